/*
 * One payment method set up for a tenant: its name and icons, its place in the order, where it
 * shows, whether it allows invoices or points, and its fee rate.
 */
using Entitys.Extension;
using System;

namespace Entitys
{
    /// <summary>
    /// 支付方式
    /// </summary>
    public class PaymentMethod : EntityBase
    {
        public string Name { get; set; }
        public int Type { get; set; }
        public string Icon { get; set; }
        public string IconBase { get; set; }
        public int Sort { get; set; }
        /// <summary>状态（1 启用）</summary>
        public int Status { get; set; }
        public bool IsCustom { get; set; }
        public bool IsClientDisplay { get; set; }
        public bool IsMobileClientDisplay { get; set; }
        public bool IsAllowMakeInvoice { get; set; }
        public bool IsGivePoint { get; set; }
        /// <summary>手续费率</summary>
        public decimal ProcedureRate { get; set; }
        public bool IsRepayment { get; set; }
        public Guid TenantId { get; set; }
    }
}
