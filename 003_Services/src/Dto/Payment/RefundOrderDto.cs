using Common.Enums;

namespace Services.Dto.Payment
{
   /// <summary>
   /// Refund request. CustomRefundAmount is a non-nullable decimal, so zero cannot be told apart
   /// from not sent. TransactionNo and RefundReason apply to different payment channels, as their
   /// comments say.
   /// </summary>
   public class RefundOrderDto
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// 自定义退款金额
        /// </summary>
        public decimal CustomRefundAmount { get; set; }

        /// <summary>
        /// 银联、支付宝、微信退款 交易确认码
        /// </summary>
        public string TransactionNo { get; set; }

        /// <summary>
        /// 珑珠退款原因
        /// </summary>
        public string RefundReason { get; set; }

    }
}
