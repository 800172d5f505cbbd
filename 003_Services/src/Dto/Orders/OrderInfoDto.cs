using Common.Enums;
using System;

namespace Services.Dto.Orders
{
    /// <summary>
    /// Read model of one order, with its payment split, discount, table and group-buy coupons.
    /// PaidAmount leaves out rounding-off and unpaid amounts, so it need not equal BillAmount after
    /// settlement. GroupCouponAmount sits apart from the Cash, Member and Juhe paid amounts.
    /// GroupCoupons may be null when the order used no coupons.
    /// </summary>
    public class OrderInfoDto
    {
        /// <summary>
        /// 订单Id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// 订单状态
        /// </summary>
        public OrderStatus Status { get; set; }

        /// <summary>
        /// 订单日期
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// 订单类型
        /// </summary>
        public OrderType OrderType { get; set; }

        /// <summary>
        /// 就餐人数
        /// </summary>
        public int ActualNumberDiners { get; set; }

        /// <summary>
        /// 订单序号
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public string CreateBy { get; set; }

        /// <summary>
        /// 会员Id
        /// </summary>
        public Guid? MemberId { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string MemberName { get; set; }

        /// <summary>
        /// 是否重结
        /// </summary>
        public bool IsResettle { get; set; }


        /// <summary>
        /// 已支付金额(不含抹零、未收款金额)
        /// </summary>
        public decimal PaidAmount { get; set; }

        /// <summary>
        /// 支付会员金额
        /// </summary>
        public decimal MemberPaidAmount { get; set; }

        /// <summary>
        /// 支付现金金额
        /// </summary>
        public decimal CashPaidAmount { get; set; }

        /// <summary>
        /// 支付聚合金额
        /// </summary>
        public decimal JuhePaidAmount { get; set; }

        /// <summary>
        /// 折扣金额
        /// </summary>
        public decimal DiscountAmount { get; set; }

        /// <summary>
        /// 折扣类型
        /// </summary>
        public int DiscountType { get; set; }

        /// <summary>
        /// 自定义号
        /// </summary>
        public string CustomNo { get; set; }

        /// <summary>
        /// 应付
        /// </summary>
        public decimal BillAmount { get; set; }

        /// <summary>
        /// 餐台名
        /// </summary>
        public string DiningTableName { get; set; }

        /// <summary>
        /// 餐台Id
        /// </summary>
        public Guid DiningTableId { get; set; }

        /// <summary>
        /// 团购券支付金
        /// </summary>
        public decimal GroupCouponAmount { get; set; }

        /// <summary>
        /// 团购券列表
        /// </summary>
        public System.Collections.Generic.List<Services.Dto.OrderGroupCoupon.OrderGroupCouponDto> GroupCoupons { get; set; }


    }
}
