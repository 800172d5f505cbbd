/*
 * Keeps one row per dictionary type for a tenant, with all of its items stored together as JSON
 * text.
 */
using Entitys.Extension;
using System;

namespace Entitys
{
    /// <summary>
    /// 自定义字典（每种类型一行）
    /// </summary>
    public class CustomDict : EntityBase
    {
        public int Type { get; set; }
        /// <summary>字典项（List&lt;Dict&gt; 的 JSON）</summary>
        public string Dict { get; set; }
        public DateTime CreationTime { get; set; }
        public Guid TenantId { get; set; }
    }
}
