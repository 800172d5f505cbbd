using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Common.Enums;

namespace Services.Dto
{

    /// <summary>
    /// 当前营业统计
    /// </summary>
    public class WorkingStatementDto
    {
        /// <summary>
        /// 是否过班
        /// </summary>
        public bool IsOverDue { get; set; }
        
        /// <summary>
        /// Covers the shift from StartDate to EndDate.
        /// </summary>
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public string CreateBy { get; set; }

        /// <summary>
        /// 营业日期
        /// </summary>
        public string BusinessDate { get; set; }

        /// <summary>
        /// 每天的统计数据
        /// </summary>
        public List<WorkingDailyStatementDto> DailyStatement { get; set; }

        /// <summary>
        /// 菜品销售汇总
        /// </summary>
        public List<SalesSummaryDto> SalesSummary { get; set; }

        /// <summary>
        /// 消费统计
        /// </summary>
        public ConsumptionStatisticsDto ConsumptionStatistics { get; set; }
    }


    /// <summary>
    /// 每日营业统计
    /// </summary>
    public class WorkingDailyStatementDto
    {
        /// <summary>
        /// Sub-objects are created up front so callers can fill them without null checks.
        /// NotSettlementOrder is not created and stays null until set.
        /// </summary>
        public WorkingDailyStatementDto()
        {
            IncomeStatement = new List<IncomeStatementDto>();
            MemberStatement = new MemberStatementDto();
            DepositStatement = new DepositStatementDto();
            SettlementOrder = new SettlementOrderDto();
            SensitivityOperation = new SensitivityOperationDto();
        }

        /// <summary>
        /// The day is a string, not a DateTime.
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// 总收入
        /// </summary>
        public decimal Income { get; set; }

        /// <summary>
        /// 收入(实收金额)
        /// </summary>
        public decimal CashIncome { get; set; }

        /// <summary>
        /// 备用金
        /// </summary>
        public decimal PettyCash { get; set; }

        /// <summary>
        /// 收入统计
        /// </summary>
        public List<IncomeStatementDto> IncomeStatement { get; set; }

        /// <summary>
        /// 已结账订单
        /// </summary>
        public SettlementOrderDto SettlementOrder { get; set; }

        /// <summary>
        /// 未结账订单
        /// </summary>
        public NotSettlementOrderDto NotSettlementOrder { get; set; }

        /// <summary>
        /// 敏感操作
        /// </summary>
        public SensitivityOperationDto SensitivityOperation { get; set; }

        /// <summary>
        /// 会员统计
        /// </summary>
        public MemberStatementDto MemberStatement { get; set; }

        /// <summary>
        /// 押金统计
        /// </summary>
        public DepositStatementDto DepositStatement { get; set; }
    }

    /// <summary>
    /// One row per payment method. PayMethod is a display string here, not the int code used in
    /// requests.
    /// </summary>
    public class IncomeStatementDto
    {
        public string PayMethod { get; set; }

        /// <summary>
        /// 总收入
        /// </summary>
        public decimal TotalIncome { get; set; }

        /// <summary>
        /// 营业收入
        /// </summary>
        public decimal BusinessIncome { get; set; }

        /// <summary>
        /// 充值
        /// </summary>
        public decimal MemberRecharge { get; set; }

        /// <summary>
        /// 挂账
        /// </summary>
        public decimal DebtAmount { get; set; }

        /// <summary>
        /// 押金
        /// </summary>
        public decimal Deposit { get; set; }

        /// <summary>
        /// 订单数量
        /// </summary>
        public int OrderCount { get; set; }
        
        /// <summary>
        /// 消费数量
        /// </summary>
        public int BusinessIncomeCount { get; set; }
        
        /// <summary>
        /// 充值数量
        /// </summary>
        public int ReChargeCount { get; set; }
    }

    /// <summary>
    /// Count only; amounts of settled orders are not held here.
    /// </summary>
    public class SettlementOrderDto
    {
        /// <summary>
        /// 订单数量
        /// </summary>
        public int OrderCount { get; set; }
    }

    /// <summary>
    /// Counts and amounts go in pairs, for unsettled and for not transferred orders.
    /// </summary>
    public class NotSettlementOrderDto
    {
        /// <summary>
        /// 未结账订单
        /// </summary>
        public int OrderCount { get; set; }

        /// <summary>
        /// 未结账订单金额
        /// </summary>
        public decimal OrderAmount { get; set; }

        /// <summary>
        /// 未转账订单
        /// </summary>
        public int NotTransferOrderCount { get; set; }

        /// <summary>
        /// 未转账订单金额
        /// </summary>
        public decimal NotTransferOrderAmount { get; set; }
    }

    /// <summary>
    /// Voided orders, by count and amount.
    /// </summary>
    public class SensitivityOperationDto
    {
        /// <summary>
        /// 作废订单数量
        /// </summary>
        public int CancelOrderCount { get; set; }

        /// <summary>
        /// 作废订单金额
        /// </summary>
        public decimal CancelOrderAmount { get; set; }
    }

    /// <summary>
    /// Each count pairs with the amount of the same name, e.g. OpenCardCount with OpenCardAmount.
    /// </summary>
    public class MemberStatementDto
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
        /// 储值数量
        /// </summary>
        public int DepositCount { get; set; }
        
        
        /// <summary>
        /// 储值金额
        /// </summary>
        public decimal DepositAmount { get; set; }
        
        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal GiveAmount { get; set; }
        
        /// <summary>
        /// 现金充值
        /// </summary>
        public decimal CashPayIncome { get; set; }
        
        /// <summary>
        /// 聚合充值
        /// </summary>
        public decimal CashPolyIncome { get; set; }
        
        /// <summary>
        /// Pair with CashPolyIncome and CashPayIncome above.
        /// </summary>
        public int CashPolyReChargeCount { get; set; }
        
        public int CashPayReChargeCount { get; set; }
    }

    /// <summary>
    /// Each action has a count and an amount: received, refunded, offset against consumption,
    /// transferred.
    /// </summary>
    public class DepositStatementDto
    {
        /// <summary>
        /// 收取数量
        /// </summary>
        public int ReceiveCount { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal ReceiveAmount { get; set; }

        /// <summary>
        /// 退回数量
        /// </summary>
        public int RefundCount { get; set; }

        /// <summary>
        /// 退回金额
        /// </summary>
        public decimal RefundAmount { get; set; }

        /// <summary>
        /// 抵消数量
        /// </summary>
        public int ConsumptionCount { get; set; }

        /// <summary>
        /// 抵消金额
        /// </summary>
        public decimal ConsumptionAmount { get; set; }

        /// <summary>
        /// 转账数量
        /// </summary>
        public int TransferCount { get; set; }

        /// <summary>
        /// 转账金额
        /// </summary>
        public decimal TransferAmount { get; set; }
    }

    /// <summary>
    /// One row per dish name, with sold count and amount.
    /// </summary>
    public class SalesSummaryDto
    {
        public string DishesName { get; set; }

        public int Count { get; set; }

        public decimal Amount { get; set; }
    }

    /// <summary>
    /// Day-level amounts by kind of discount and by order type.
    /// </summary>
    public class ConsumptionStatisticsDto
    {
        /// <summary>
        /// 赠送
        /// </summary>
        public decimal GiveAmount { get; set; }

        /// <summary>
        /// 特惠金额
        /// </summary>
        public decimal DiscountAmount { get; set; }

        /// <summary>
        /// Discount from membership, kept apart from DiscountAmount.
        /// </summary>
        public decimal MemberDiscountAmount { get; set; }

        /// <summary>
        /// 减免
        /// </summary>
        public decimal RemissionAmount { get; set; }

        /// <summary>
        /// 营业额
        /// </summary>
        public decimal BusinessIncomeAmount { get; set; }

        /// <summary>
        /// 不记录营业额
        /// </summary>
        public decimal NotBusinessIncomeAmount { get; set; }

        /// <summary>
        /// 堂食总金额
        /// </summary>
        public decimal DineInAmount { get; set; }

        /// <summary>
        /// 外卖总金额
        /// </summary>
        public decimal TakeOutAmount { get; set; }

        /// <summary>
        /// 预留
        /// </summary>
        public decimal ReserveAmount { get; set; }
        /// <summary>
        /// A count typed as decimal.
        /// </summary>
        public decimal ReserveCount { get; set; }
        
        
        /// <summary>
        /// 取消预定退款总金额
        /// </summary>
        public decimal ReserveRefundAmount { get; set; }
        
    }
}
