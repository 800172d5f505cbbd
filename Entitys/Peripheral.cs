/*
 * A peripheral such as a cash drawer, with its type, port, MAC address, model and a Status flag.
 */
using Common.Enums;
using Entitys.Extension;
using System;

namespace Entitys
{
    /// <summary>
    /// 外设（钱箱等）
    /// </summary>
    public class Peripheral : EntityBase
    {
        public string Name { get; set; }
        public PeripheralType PeripheralType { get; set; }
        public string Port { get; set; }
        public string Mac { get; set; }
        public string ModelNumber { get; set; }
        public bool Status { get; set; }
        public Guid TenantId { get; set; }
    }
}
