namespace Services.Dto.Working
{
    /// <summary>
    /// Member card figures for a shift. Each count is paired with its amount. Cash and
    /// aggregated-payment top-ups are counted separately.
    /// </summary>
    public class MemberDataStatisticsDto
    {

        /// <summary>
        /// 开卡数量
        /// </summary>
        public int OpenCardCount { get; set; }

        /// <summary>
        /// 开卡金额
        /// </summary>
        public decimal OpenCardAmount { get; set; }

        /// <summary>
        /// 退卡数量
        /// </summary>
        public int RefundCardCount { get; set; }

        /// <summary>
        /// 退卡金额
        /// </summary>
        public decimal RefundCardAmount { get; set; }

        /// <summary>
        /// 换卡数量
        /// </summary>
        public int ChangeCardCount { get; set; }

        /// <summary>
        /// 换卡金额
        /// </summary>
        public decimal ChangeCardAmount { get; set; }



        /// <summary>
        /// 押金数量
        /// </summary>
        public int DepositCount { get; set; }

        /// <summary>
        /// 押金金额
        /// </summary>
        public decimal DepositAmount { get; set; }


        /// <summary>
        /// 赠送的余额
        /// </summary>
        public decimal GiveAmount { get; set; }

        /// <summary>
        /// 会员充值时线下现金收入
        /// </summary>
        public decimal CashPayIncome { get; set; }

        /// <summary>
        /// 会员充值时线下支付方式为聚合支付收入
        /// </summary>
        public decimal CashPolyIncome { get; set; }

        /// <summary>
        /// 会员充值时线下支付方式为聚合支付充值次数
        /// </summary>
        public int CashPolyReChargeCount { get; set; }

        /// <summary>
        /// 会员充值时线下支付方式为现金充值次数
        /// </summary>
        public int CashPayReChargeCount { get; set; }
    }
}
