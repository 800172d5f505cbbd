/*
 * One printing rule of a device for front desk or kitchen: the ticket types, copy counts, tables
 * and dishes it applies to, and merge and split flags. These are stored as text fields that
 * callers must parse.
 */
using Common.Enums;
using Entitys.Extension;
using SqlSugar;
using System;

namespace Entitys
{
    /// <summary>
    /// 打印设备的打印策略（前台 / 后厨）
    /// </summary>
    public class PrintDevicePurposeTactics : EntityBase
    {
        public Guid DeviceId { get; set; }
        public PrintDevicePurposeType PurposeType { get; set; }
        /// <summary>小票类型编号，逗号分隔</summary>
        public string Tickets { get; set; }
        /// <summary>小票份数配置（[{TicketType,CopiesNumber}] 的 JSON）</summary>
        public string TicketConfig { get; set; }
        public bool IsMerge { get; set; }
        public bool IsSplit { get; set; }
        public bool IsClassSplit { get; set; }
        /// <summary>适用桌台 Id 文本（空为全部）</summary>
        public string Areas { get; set; }
        /// <summary>适用菜品 Id 文本</summary>
        public string Dishes { get; set; }
        public int SourceType { get; set; }
        public bool Status { get; set; }
        public DateTime? LastModificationTime { get; set; }
        public Guid TenantId { get; set; }

        /// <summary>
        /// Joins DeviceId to the printer's key. PrintDevicePurposeTacticsRepository.GetSingleAsync
        /// includes it.
        /// </summary>
        [Navigate(NavigateType.OneToOne, nameof(DeviceId))]
        public PrintDevice PrintDevice { get; set; }
    }
}
