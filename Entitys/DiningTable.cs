/*
 * A table within an area, with its seat count, status and the orders placed at it; the area name
 * is stored beside the area Id.
 */
using Common.Enums;
using Entitys.Extension;
using SqlSugar;
using System;
using System.Collections.Generic;

namespace Entitys
{
    /// <summary>
    /// 桌台
    /// </summary>
    public class DiningTable : EntityBase
    {
        public string Name { get; set; }
        public Guid DiningTableAreaId { get; set; }
        public string DiningTableAreaName { get; set; }
        public int NumberDine { get; set; }
        public int MnemonicCode { get; set; }
        /// <summary>桌台类型（-1 快餐桌台）</summary>
        public int DiningTableType { get; set; }
        public DiningTableStatus Status { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime? LastModificationTime { get; set; }
        public bool IsSync { get; set; }
        public Guid TenantId { get; set; }

        /// <summary>
        /// Filled by SqlSugar from OrderInfo rows whose DiningTableId equals this table's Id, so
        /// one table can hold several orders.
        /// </summary>
        [Navigate(NavigateType.OneToMany, nameof(OrderInfo.DiningTableId))]
        public List<OrderInfo> Orders { get; set; }
    }
}
