/*
 * A print layout stored as one row: its size in Width and Height, its kind in Classify and
 * TicketType, and its elements as one JSON string in Attributes.
 */
using Entitys.Extension;
using System;

namespace Entitys
{
    /// <summary>
    /// 自定义打印模板
    /// </summary>
    public class CustomPrintTemplate : EntityBase
    {
        public string Name { get; set; }
        public int TicketType { get; set; }
        /// <summary>模板分类（1 小票 2 标签）</summary>
        public int Classify { get; set; }
        public bool Status { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        /// <summary>模板元素（List&lt;CustomPrintTemplateAttribute&gt; 的 JSON）</summary>
        public string Attributes { get; set; }
        public DateTime CreationTime { get; set; }
        public Guid TenantId { get; set; }
    }
}
