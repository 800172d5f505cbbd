/*
 * A text key and value pair of settings, held per tenant.
 */
using Entitys.Extension;
using System;

namespace Entitys
{
    /// <summary>
    /// 系统设置（键值）
    /// </summary>
    public class SystemSetting : EntityBase
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public Guid TenantId { get; set; }
    }
}
