using Common.Enums;

namespace Services.Dto.Payment
{
   /// <summary>
   /// Payment result. TransactionNo must be kept because a later refund needs it.
   /// </summary>
   public class UnifiedOrderResultDto
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// 实付金额（订单一共应该实付的金额）
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// 交易确认号 用于退款
        /// </summary>
        public string TransactionNo { get; set; }

    }
}
