using Common.Enums;
using System;
using System.Collections.Generic;

namespace Services.Dto.Deposit
{
    /// <summary>
    /// 寄存记录
    /// </summary>
    public class DepositDto
    {
        /// <summary>
        /// 寄存Id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// 寄存单号
        /// </summary>
        public string DepositNo { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public DepositStatus Status { get; set; }

        /// <summary>
        /// 寄存时间
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// 到期时间
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// 剩余寄存菜品
        /// </summary>
        public List<DepositDishesDto> Dishes { get; set; }

        /// <summary>
        /// 寄存与取出记录
        /// </summary>
        public List<DepositDishesLogDto> Log { get; set; }
    }
}
