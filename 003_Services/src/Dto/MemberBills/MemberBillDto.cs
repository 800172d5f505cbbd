using System;

namespace Services.Dto.MemberBills
{
    /// <summary>
    /// Account bill row for list views. Amounts are decimal and points are int. CreationTime and
    /// SettlementDate are nullable, so a bill may carry no time at all. MemberName, Phone and
    /// MemberNo repeat member fields so a list can show them without loading the member. CreatorId
    /// is nullable while CreateBy is a string, so either one may be empty.
    /// </summary>
    public class MemberBillDto
    {
        /// <summary>
        /// 单号
        /// </summary>
        public string BillNo { get; set; }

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
        public decimal GiftAmount { get; set; }

        /// <summary>
        /// 赠送的积分
        /// </summary>
        public int GiftPoints { get; set; }

        /// <summary>
        /// 充值金额
        /// </summary>
        public decimal Amount { get; set; } 

        /// <summary>
        /// 操作备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime? CreationTime { get; set; }

        /// <summary>
        /// 结算时间
        /// </summary>
        public DateTime? SettlementDate { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string MemberName { get; set; }

        /// <summary>
        /// 会员手机号
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string MemberNo { get; set; }

        /// <summary>
        /// 变动的积分
        /// </summary>
        public int DiffPoint { get; set; }

        /// <summary>
        /// 会员卡押金
        /// </summary>
        public decimal Deposit { get; set; }

        /// <summary>
        /// 操作账户
        /// </summary>
        public string CreateBy { get; set; }

        /// <summary>
        /// 操作设备
        /// </summary>
        public string CreateDevice { get; set; }

        /// <summary>
        /// 操作人员
        /// </summary>
        public Guid? CreatorId { get; set; }


    }
}
