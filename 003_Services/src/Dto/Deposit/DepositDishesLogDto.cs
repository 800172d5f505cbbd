using Common.Enums;
using System;
using System.Collections.Generic;

namespace Services.Dto.Deposit
{
    /// <summary>
    /// Deposit log entry without dish or guest details. Entries that share a Group belong to one
    /// operation.
    /// </summary>
    public class DepositDishesLogDto
    {
        /// <summary>
        /// 日志内容
        /// </summary>
        public List<string> Content { get; set; }

        /// <summary>
        /// 寄存ID
        /// </summary>
        public Guid DepositId { get; set; }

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
        /// 操作人账号
        /// </summary>
        public string CreateBy { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 组 相同操作类型的组
        /// </summary>
        public Guid Group { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime CreationTime { get; set; }
    }
}
