/*
 * A customer's deposit record whose items live in DepositDishes rows. When navigation is
 * requested, SqlSugar fills Dishes with the rows whose DepositDishes.DepositId matches this Id.
 */
using Common.Enums;
using Entitys.Extension;
using SqlSugar;
using System;
using System.Collections.Generic;

namespace Entitys
{
    /// <summary>
    /// 寄存记录
    /// </summary>
    public class Deposit : EntityBase
    {
        public string DepositNo { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Remark { get; set; }
        public DepositStatus Status { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>到期时间</summary>
        public DateTime EndDate { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime? LastModificationTime { get; set; }
        public Guid TenantId { get; set; }

        /// <summary>寄存与取出的菜品</summary>
        [Navigate(NavigateType.OneToMany, nameof(DepositDishes.DepositId))]
        public List<DepositDishes> Dishes { get; set; }
    }
}
