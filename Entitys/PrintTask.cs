/*
 * One print job sent to a device. It keeps the serialised content and the dish names, and a resent
 * job points to its source task through SourceTaskId.
 */
using Entitys.Extension;
using System;

namespace Entitys
{
    /// <summary>
    /// 打印任务
    /// </summary>
    public class PrintTask : EntityBase
    {
        public Guid DeviceId { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public int TicketType { get; set; }
        public string OrderNo { get; set; }
        public string SerialNumber { get; set; }
        /// <summary>打印内容（ClientPrintModel 的 JSON）</summary>
        public string Content { get; set; }
        /// <summary>菜品名，逗号分隔</summary>
        public string Details { get; set; }
        /// <summary>是否打印成功</summary>
        public bool Status { get; set; }
        public string Reason { get; set; }
        /// <summary>重发时的原任务</summary>
        public Guid? SourceTaskId { get; set; }
        public bool IsReSend { get; set; }
        /// <summary>
        /// Left at its default, this is set to the current time by RepositoryBase's insert methods.
        /// </summary>
        public DateTime CreationTime { get; set; }
        public Guid TenantId { get; set; }
    }
}
