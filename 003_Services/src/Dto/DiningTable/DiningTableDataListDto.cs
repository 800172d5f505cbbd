using Common.Enums;
using Services.Dto.Orders;
using System;
using System.Collections.Generic;

namespace Services.Dto.DiningTable
{
    /// <summary>
    /// Table screen data: the tables, counts per status and a settlement summary.
    /// </summary>
    public class DiningTableDataListDto
    {
        public List<DiningTableDto> DiningTables { get; set; }

        public List<DiningTableStatisticsDto> StatusStatistics { get; set; }

        public SettleAccountInfo SettleAccountInfo { get; set; }
        
    }

    /// <summary>
    /// Number of tables in one status.
    /// </summary>
    public class DiningTableStatisticsDto
    {
        public int Status { get; set; }

        public int Count { get; set; }
    }

    /// <summary>
    /// Settlement summary. HaveSettledAmount and UnsettledAmount are stored apart from TotalAmount,
    /// and no sum rule is enforced here.
    /// </summary>
    public class SettleAccountInfo
    {
        /// <summary>
        /// 总桌数
        /// </summary>
        public int DiningTableCount { get; set; }

        /// <summary>
        /// 总人数
        /// </summary>
        public int PersonCount { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal TotalAmount { get; set; }

        /// <summary>
        /// 已结
        /// </summary>
        public decimal HaveSettledAmount { get; set; }

        /// <summary>
        /// 未结
        /// </summary>
        public decimal UnsettledAmount { get; set; }
    }

    /// <summary>
    /// Table view. ActualNumberDiners and OpenDate are strings, so they can be empty when the table
    /// is free.
    /// </summary>
    public class DiningTableDto
    {
        /// <summary>
        /// 餐台Id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 餐台区域Id
        /// </summary>
        public Guid DiningTableAreaId { get; set; }

        /// <summary>
        /// 容纳人数
        /// </summary>
        public int NumberDine { get; set; }

        /// <summary>
        /// 助记码
        /// </summary>
        public int MnemonicCode { get; set; }

        /// <summary>
        /// 餐台类型 0、餐厅 1、票务 2、自助
        /// </summary>
        public int DiningTableType { get; set; }

        /// <summary>
        /// 状态 DiningTableStatus
        /// </summary>
        public DiningTableStatus Status { get; set; }

        /// <summary>
        /// 订单
        /// </summary>
        public List<OrderDto> Orders { get; set; }

        /// <summary>
        /// 实际人数
        /// </summary>
        public string ActualNumberDiners { get; set; }

        /// <summary>
        /// 账单金额
        /// </summary>
        public decimal BillAmount { get; set; }

        /// <summary>
        /// 正在使用的开台时间
        /// </summary>
        public string OpenDate { get; set; }

    }
}
