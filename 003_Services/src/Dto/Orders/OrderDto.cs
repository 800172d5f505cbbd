using System;
using Common.Enums;

namespace Services.Dto.Orders
{
    /// <summary>
    /// Short order view for lists. The payment fields follow the same split as OrderInfoDto.
    /// </summary>
    public class OrderDto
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
        /// 会员
        /// </summary>
        public string MemberName { get; set; }

        /// <summary>
        /// 是否重结
        /// </summary>
        public bool IsResettle { get; set; }


        /// <summary>
        /// 支付金额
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
        /// 自定义号
        /// </summary>
        public string CustomNo { get; set; }
    }
}
