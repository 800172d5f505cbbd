/*
 * One shift record: start and end times, petty cash, income, and the shift report kept as JSON
 * text in Statement.
 */
using Entitys.Extension;
using System;

namespace Entitys
{
    /// <summary>
    /// 交班记录
    /// </summary>
    public class WorkingRecord : EntityBase
    {
        /// <summary>班次</summary>
        public int WorkingShift { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>交班时间（空为当班中）</summary>
        public DateTime? EndDate { get; set; }
        /// <summary>备用金</summary>
        public decimal PettyCash { get; set; }
        public decimal Income { get; set; }
        public string Remark { get; set; }
        /// <summary>交班报表（WorkingStatementDto 的 JSON）</summary>
        public string Statement { get; set; }
        /// <summary>
        /// CreatorId and CreationTime are filled from the session and the clock by RepositoryBase
        /// when they are left at their defaults on insert.
        /// </summary>
        public Guid CreatorId { get; set; }
        public string CreateBy { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime? LastModificationTime { get; set; }
        public bool? IsSync { get; set; }
        public Guid TenantId { get; set; }
    }
}
