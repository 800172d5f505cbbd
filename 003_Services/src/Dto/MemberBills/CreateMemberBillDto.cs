using System;

namespace Services.Dto.MemberBills
{
    /// <summary>
    /// Input for a new account bill. GiftAmount and GiftPoints arrive as strings, unlike the
    /// decimal and int on MemberBillDto, so they must be parsed and can be empty or unparsable.
    /// Amount is already a decimal.
    /// </summary>
    public class CreateMemberBillDto
    {
        /// <summary>
        /// 会员id
        /// </summary>
        public Guid MemberId { get; set; }

        /// <summary>
        /// 账户操作类型
        /// </summary>
        public int MemberBillType { get; set; }

        /// <summary>
        /// 充值方式
        /// </summary>
        public int PayMethod { get; set; }

        /// <summary>
        /// 赠送的余额
        /// </summary>
        public string GiftAmount { get; set; }

        /// <summary>
        /// 赠送的积分
        /// </summary>
        public string GiftPoints { get; set; }

        /// <summary>
        /// 充值金额
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// 操作备注
        /// </summary>
        public string Remark { get; set; }

    }
}
