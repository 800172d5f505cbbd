/*
 * One movement on a member's account. MemberBillType gives its kind, and PaidAmount and PaidDate
 * record the payment.
 */
using Entitys.Extension;
using System;

namespace Entitys
{
    /// <summary>
    /// 会员账单
    /// </summary>
    public class MemberBill : EntityBase
    {
        public string BillNo { get; set; }
        public Guid MemberId { get; set; }
        /// <summary>账单类型（1 消费 2 充值 3 转出 4 转入 5 撤销 6 退款 7 预充值）</summary>
        public int MemberBillType { get; set; }
        public decimal Amount { get; set; }
        public int PayMethod { get; set; }
        public decimal PaidAmount { get; set; }
        /// <summary>
        /// Nullable, so a bill can exist without a payment time.
        /// </summary>
        public DateTime? PaidDate { get; set; }
        public string Remark { get; set; }
        public DateTime CreationTime { get; set; }
    }
}
