/*
 * A unit of measure for dishes, with a type code and an optional conversion amount.
 */
using Entitys.Extension;
using System;

namespace Entitys
{
    /// <summary>
    /// 菜品单位
    /// </summary>
    public class DishesUnit : EntityBase
    {
        public string Name { get; set; }
        public int UnitType { get; set; }
        /// <summary>换算数量</summary>
        public decimal? Conversion { get; set; }
        public Guid TenantId { get; set; }
    }
}
