using Entitys.Extension;
using System;

namespace Entitys
{
    /// <summary>
    /// 桌台区域（Id 等于 TenantId 的为快餐区域）
    /// </summary>
    public class DiningTableArea : EntityBase
    {
        public string Name { get; set; }
        public int Sort { get; set; }
        public Guid TenantId { get; set; }
    }
}
