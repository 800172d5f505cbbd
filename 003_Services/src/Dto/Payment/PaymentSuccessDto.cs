using Common.Enums;

namespace Services.Dto.Payment
{
    /// <summary>
    /// Payment callback. PayMethod is the enum, not an int.
    /// </summary>
    public class PaymentSuccessDto
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// 珑珠 交易确认码
        /// </summary>
        public string TransactionNo { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public PayMethod PayMethod { get; set; }
    }
}
