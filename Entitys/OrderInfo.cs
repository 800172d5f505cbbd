/*
 * An order row stored through SqlSugar, holding its table and member, status and type, the payment
 * split by method, discount, invoice and cancel details. Dishes and DiningTable are navigation
 * properties that stay null unless a query asks for them with Includes.
 */
using Common.Enums;
using Entitys.Extension;
using SqlSugar;
using System;
using System.Collections.Generic;

namespace Entitys
{
    /// <summary>
    /// 订单
    /// </summary>
    public class OrderInfo : EntityBase
    {
        public string OrderNo { get; set; }
        public Guid? DiningTableId { get; set; }
        public Guid? MemberId { get; set; }
        public string MemberName { get; set; }
        /// <summary>
        /// Orders in OrderStatus.Ordering count as open: DiningTableRepository keeps only these on
        /// each table, and GetLastOrder looks only among them.
        /// </summary>
        public OrderStatus Status { get; set; }
        public OrderType OrderType { get; set; }
        public OrderSourceType Source { get; set; }
        public string Remark { get; set; }
        /// <summary>就餐人数</summary>
        public int ActualNumberDiners { get; set; }
        /// <summary>订单序号（数字文本）</summary>
        public string SerialNumber { get; set; }
        /// <summary>自定义号</summary>
        public string CustomNo { get; set; }
        /// <summary>是否已同步到云端</summary>
        public bool IsSync { get; set; }
        /// <summary>快餐单是否已加菜</summary>
        public bool IsPurchase { get; set; }
        /// <summary>
        /// If this is null or Guid.Empty when InsertRangeAsync or InsertOrUpdateAsync runs,
        /// RepositoryBase replaces it with the session user's Id.
        /// </summary>
        public Guid? CreatorId { get; set; }
        /// <summary>
        /// Open orders on a table are listed oldest first by this value, and GetLastOrder takes the
        /// newest. Left at DateTime.MinValue on a RepositoryBase insert, it becomes DateTime.Now.
        /// </summary>
        public DateTime CreationTime { get; set; }
        public Guid? CashierEmployeeId { get; set; }
        public string CashierEmployeeName { get; set; }
        /// <summary>支付方式（1 聚合 2 现金 3 会员 ≥100 自定义）</summary>
        public int PayMethod { get; set; }
        public decimal PaidAmount { get; set; }
        public DateTime? PaidDate { get; set; }
        public decimal MemberPaidAmount { get; set; }
        public decimal JuhePaidAmount { get; set; }
        public decimal CashPaidAmount { get; set; }
        public decimal CustomPaidAmount { get; set; }
        public decimal RefundAmount { get; set; }
        public string TransactionNo { get; set; }
        /// <summary>是否免单</summary>
        public bool IsFree { get; set; }
        public string FreeReason { get; set; }
        /// <summary>折扣类型（0 金额 1 比率）</summary>
        public int DiscountType { get; set; }
        public decimal DiscountValue { get; set; }
        public decimal DiscountAmount { get; set; }
        public bool InvoiceStatus { get; set; }
        public int InvoiceType { get; set; }
        public DateTime? InvoiceDate { get; set; }
        /// <summary>是否重结</summary>
        public bool IsResettle { get; set; }
        public DateTime? CancelDate { get; set; }
        /// <summary>叫号状态（0 未叫号）</summary>
        public int CallStatus { get; set; }
        /// <summary>
        /// RepositoryBase fills this from the session tenant when it is empty on insert, and
        /// GetLastOrder filters on it.
        /// </summary>
        public Guid TenantId { get; set; }

        /// <summary>订单菜品（每份一行）</summary>
        [Navigate(NavigateType.OneToMany, nameof(OrderDishes.OrderId))]
        public List<OrderDishes> Dishes { get; set; }

        /// <summary>
        /// Joins DiningTableId to the table's key, so it stays null when DiningTableId is null.
        /// </summary>
        [Navigate(NavigateType.OneToOne, nameof(DiningTableId))]
        public DiningTable DiningTable { get; set; }
    }
}
