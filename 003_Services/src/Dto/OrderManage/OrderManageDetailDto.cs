using Common.Enums;
using Services.Dto.OrderGroupCoupon;
using Services.Dto.OrderOperation;
using Services.Dto.Orders;
using System;
using System.Collections.Generic;

namespace Services.Dto.OrderManage
{
    /// <summary>
    /// Full order detail. BillAmount, DiscountValue, DishesSummationAmount, NeedPaidAmount,
    /// GroupCouponsAmount and PaidAmount are stored separately, and no rule relating them is
    /// enforced here. PaidDate is null until payment. Both CreateDate and CreationTime exist. The
    /// three lists may be null if they are not filled.
    /// </summary>
    public class OrderManageDetailDto
    {
        /// <summary>
        /// OrderId
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// 订单状态 1：下单未提交 2：下单已提交 3：订单已消单 4：订单已完成 5：订单已撤销('消单45'订单状态收银端做取舍使用,预订单在此处订单撤销中撤销)
        /// </summary>
        public OrderStatus Status { get; set; }

        /// <summary>
        /// 下单时间时间
        /// </summary>
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// 订单类型（1：店内 2：外带 ）
        /// </summary>
        public int OrderType { get; set; }

        /// <summary>
        /// 餐台号
        /// </summary>
        public string DiningTableName { get; set; }

        /// <summary>
        /// 区域名称
        /// </summary>
        public string DiningTableAreaName { get; set; }

        /// <summary>
        /// 支付方式（1、支付宝 2、微信 3、银联 4、珑珠会员 5、现金  6、会员储值）
        /// </summary>
        public int PayMethod { get; set; }

        /// <summary>
        /// 实收
        /// </summary>
        public decimal PaidAmount { get; set; }

        /// <summary>
        /// 支付时间
        /// </summary>
        public DateTime? PaidDate { get; set; }

        /// <summary>
        /// 账单金额/订单金额
        /// </summary>
        public decimal BillAmount { get; set; }

        /// <summary>
        /// 人数
        /// </summary>
        public int ActualNumberDiners { get; set; }

        /// <summary>
        /// 发票状态
        /// </summary>
        public int InvoiceStatus { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        public string CreateBy { get; set; }

        /// <summary>
        /// 下单时间
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal DiscountValue { get; set; }

        /// <summary>
        /// 菜品金额
        /// </summary>
        public decimal DishesSummationAmount { get; set; }

        /// <summary>
        /// 应收金额
        /// </summary>
        public decimal NeedPaidAmount { get; set; }

        /// <summary>
        /// 团购券金额
        /// </summary>
        public decimal GroupCouponsAmount { get; set; }

        /// <summary>
        /// 订单明细
        /// </summary>
        public List<OrderDishesDto> Dishes { get; set; }

        /// <summary>
        /// 流程流水
        /// </summary>
        public List<OrderOperationDto> OrderOperation { get; set; }

        /// <summary>
        /// 团购券
        /// </summary>
        public List<OrderGroupCouponDto> GroupCoupons { get; set; }
    }
}
