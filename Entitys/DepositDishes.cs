/*
 * One deposit or withdrawal line for a Deposit. OperationType tells which it is, and rows that
 * share Group belong to the same action.
 */
using Common.Enums;
using Entitys.Extension;
using SqlSugar;
using System;

namespace Entitys
{
    /// <summary>
    /// 寄存菜品（寄存或取出一行）
    /// </summary>
    public class DepositDishes : EntityBase
    {
        public Guid DepositId { get; set; }
        public Guid DishesId { get; set; }
        public string DishesName { get; set; }
        public string DishesUnit { get; set; }
        public decimal Count { get; set; }
        public DepositOperationType OperationType { get; set; }
        /// <summary>同一次寄存或取出的分组</summary>
        public Guid Group { get; set; }
        public Guid? EmployeeId { get; set; }
        public string EmployeeName { get; set; }
        public string Remark { get; set; }
        public DateTime CreationTime { get; set; }
        public Guid TenantId { get; set; }

        /// <summary>
        /// Resolved through DepositId, so loading Deposit requires that key to be set.
        /// </summary>
        [Navigate(NavigateType.OneToOne, nameof(DepositId))]
        public Deposit Deposit { get; set; }
    }
}
