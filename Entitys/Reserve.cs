/*
 * A named reservation at a date for a tenant.
 */
using Entitys.Extension;
using System;

namespace Entitys
{
    /// <summary>
    /// 预定
    /// </summary>
    public class Reserve : EntityBase
    {
        public string Name { get; set; }
        public DateTime ReserveDate { get; set; }
        public Guid TenantId { get; set; }
    }
}
