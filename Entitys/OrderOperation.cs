/*
 * One logged action on an order, with its type, text, device and operator. Order joins back by
 * matching OrderNo to OrderInfo.OrderNo, not by Id.
 */
using Common.Enums;
using Entitys.Extension;
using SqlSugar;
using System;

namespace Entitys
{
    /// <summary>
    /// 订单操作记录
    /// </summary>
    public class OrderOperation : EntityBase
    {
        public string OrderNo { get; set; }
        public OrderOperationType Type { get; set; }
        public string Content { get; set; }
        /// <summary>操作设备（pos / mobile）</summary>
        public string Device { get; set; }
        public string CreateBy { get; set; }
        public DateTime CreationTime { get; set; }
        public Guid TenantId { get; set; }

        /// <summary>所属订单（按订单号关联）</summary>
        [Navigate(NavigateType.OneToOne, nameof(OrderNo), nameof(OrderInfo.OrderNo))]
        public OrderInfo Order { get; set; }
    }
}
