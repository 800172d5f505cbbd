using Common.Enums;

namespace Services.Dto.Deposit
{
    /// <summary>
    /// Deposit list filter. Both enums default to their zero members when omitted.
    /// </summary>
    public class DepositRequestDto:BaseRequestDto
    {
        /// <summary>
        /// 时间类型
        /// </summary>
        public DepositDateType DateType { get; set; }

        /// <summary>
        /// 状态 1、正常  锁定
        /// </summary>
        public DepositStatus Status { get; set; }
    }
}
