using Common.Enums;

namespace Services.Dto.Payment
{
    /// <summary>
    /// Third-party payment with the channel as an int and the customer's payment code.
    /// </summary>
    public class PaymentDto
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// 支付方式 1:支付宝 2:微信 3:云闪付 4:珑珠
        /// </summary>
        public int PayMethod { get; set; }

        /// <summary>
        /// 付费升级  第三方实付金额
        /// </summary>
        public decimal Amount { get; set; }
        /// <summary>
        /// 客户支付凭证
        /// </summary>
        public string AuthCode { get; set; }

    }
}
