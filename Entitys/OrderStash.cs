/*
 * A stashed cart kept as client JSON text, with an optional price and member.
 */
using Entitys.Extension;
using System;

namespace Entitys
{
    /// <summary>
    /// 暂存订单
    /// </summary>
    public class OrderStash : EntityBase
    {
        public decimal? Price { get; set; }
        /// <summary>购物车（客户端 JSON）</summary>
        public string CartList { get; set; }
        public Guid? MemberId { get; set; }
        public string MemberName { get; set; }
        /// <summary>
        /// This is a non-nullable Guid, so RepositoryBase fills it from the session when it is
        /// Guid.Empty.
        /// </summary>
        public Guid CreatorId { get; set; }
        public DateTime CreationTime { get; set; }
        public Guid TenantId { get; set; }
    }
}
