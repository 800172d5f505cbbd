using Common.Enums;
using System;

namespace Services.Dto.Deposit
{
    /// <summary>
    /// One dish line of a deposit or a top-up. OperationType separates the two, and Count is
    /// decimal.
    /// </summary>
    public class DepositDishesDto
    {
        /// <summary>
        /// 菜品ID
        /// </summary>
        public Guid DishesId { get; set; }

        /// <summary>
        /// 菜品名称
        /// </summary>
        public string DishesName { get; set; }

        /// <summary>
        /// 寄存ID
        /// </summary>
        public Guid DepositId { get; set; }

        /// <summary>
        /// 寄存数量
        /// </summary>
        public decimal Count { get; set; }

        /// <summary>
        /// 操作类型(1、寄存 2、补充 3、取出)
        /// </summary>
        public DepositOperationType OperationType { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        public Guid? EmployeeId { get; set; }

        /// <summary>
        /// 员工名称
        /// </summary>
        public string EmployeeName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 组 相同操作类型的组
        /// </summary>
        public Guid Group { get; set; }

        /// <summary>
        /// 菜品单位
        /// </summary>
        public string DishesUnit { get; set; }
    }
}
