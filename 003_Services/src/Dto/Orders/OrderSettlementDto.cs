using System;

namespace Services.Dto.Orders
{
    /// <summary>
    /// 结算
    /// </summary>
    public class OrderSettlementDto
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public int PayMethod { get; set; }
        /// <summary>
        /// 支付金额
        /// </summary>
        public decimal PaidAmount { get; set; }
        /// <summary>
        /// 绑定会员Id
        /// </summary>
        public Guid? MemberId { get; set; }
        /// <summary>
        /// 会员支付金额
        /// </summary>
        public decimal MemberPaidAmount { get; set; }
        /// <summary>
        /// 折扣类型
        /// </summary>
        public int DiscountType { get; set; }
        /// <summary>
        /// 折扣
        /// </summary>
        public decimal DiscountValue { get; set; }
        /// <summary>
        /// 折扣金额
        /// </summary>
        public decimal DiscountAmount { get; set; }
        /// <summary>
        ///是否免单
        /// </summary>
        public bool IsFree { get; set; }
        /// <summary>
        /// 免单原因
        /// </summary>
        public string FreeReason { get; set; }
        /// <summary>
        /// 是否打印订单
        /// </summary>
        public bool InvoiceStatus { get; set; }

        /// <summary>
        /// 交易流水单号
        /// </summary>
        public string TransactionNo { get; set; }


        /// <summary>
        ///  是否打印结算
        /// </summary>
        public bool? IsPrintSettlementTicket { get; set; }
        /// <summary>
        /// 是否清台
        /// </summary>
        public bool IsClearTable { get; set; } = true;
    }
}
