/*
 * A printer with its size and connection version. Its PurposeTactics rows point back through
 * DeviceId, and each of those rows can load this device through its own PrintDevice navigation.
 */
using Common.Enums;
using Entitys.Extension;
using SqlSugar;
using System;
using System.Collections.Generic;

namespace Entitys
{
    /// <summary>
    /// 打印设备
    /// </summary>
    public class PrintDevice : EntityBase
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public PrintDeviceType DeviceType { get; set; }
        public PrintDeviceStatus Status { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>版本（空或 0 直连，1 使用扩展器）</summary>
        public int? Version { get; set; }
        public Guid TenantId { get; set; }

        /// <summary>打印策略</summary>
        [Navigate(NavigateType.OneToMany, nameof(PrintDevicePurposeTactics.DeviceId))]
        public List<PrintDevicePurposeTactics> PurposeTactics { get; set; }
    }
}
