using Common.Enums;
using System;

namespace Services.Dto.Deposit
{
    /// <summary>
    /// One dish in a take-out request. Count is decimal, so fractional amounts such as weighed
    /// dishes are possible. The value is not checked against the amount still held.
    /// </summary>
    public class DepositDishesTakeOutInfoDto
    {
        /// <summary>
        /// 菜品ID
        /// </summary>
        public Guid DishesId { get; set; }

        /// <summary>
        /// 寄存ID
        /// </summary>
        public Guid DepositId { get; set; }

        /// <summary>
        /// 取出数量
        /// </summary>
        public decimal Count { get; set; }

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
        /// 菜品名称
        /// </summary>
        public string DishesName { get; set; }

        /// <summary>
        /// 菜品单位
        /// </summary>
        public string DishesUnit { get; set; }
    }
}
