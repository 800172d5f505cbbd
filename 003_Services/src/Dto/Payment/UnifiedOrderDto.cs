using Common.Enums;

namespace Services.Dto.Payment
{
   /// <summary>
   /// Payment request. Amount and PayMethod are strings here, while PaymentDto uses decimal and
   /// int, so they must be parsed. A null IsPrintSettlementTicket leaves printing undecided.
   /// </summary>
   public class UnifiedOrderDto
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// 支付总金额
        /// </summary>
        public string Amount { get; set; }

        /// <summary>
        /// 客户支付凭证
        /// </summary>
        public string AuthCode { get; set; }

        /// <summary>
        /// 支付方式 
        /// （1:支付宝 2:微信 3:云闪付 4:珑珠）
        /// </summary>
        public string PayMethod { get; set; }

        /// <summary>
        /// 是否打印结算小票
        /// </summary>
        public bool? IsPrintSettlementTicket { get; set; }
    }
}
