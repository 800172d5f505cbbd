using Common.Enums;

namespace Services.Dto.Members
{
    /// <summary>
    /// Reverses a top-up, located by bill number. TransactionNo and RefundReason serve different
    /// channels.
    /// </summary>
    public class MemberRevocationRechargeDto
    {
        /// <summary>
        /// 账户流水号
        /// </summary>
        public string BillNo { get;  set; }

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
