namespace Common
{
    /// <summary>
    /// 会员流水类型（与 MemberBill.MemberBillType 对应）
    /// </summary>
    public enum MemberBillTypeEnum
    {
        /// <summary>消费</summary>
        AmountSpread = 1,
        /// <summary>充值</summary>
        RechargeIn = 2,
        /// <summary>转出</summary>
        AgentAmount = 3,
        /// <summary>转入</summary>
        AmountGift = 4
    }
}
