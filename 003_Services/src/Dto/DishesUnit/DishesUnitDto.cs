using System;

namespace Services.Dto.DishesUnit
{
    /// <summary>
    /// 菜品单位
    /// </summary>
    public class DishesUnitDto
    {
        /// <summary>
        /// Id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// 菜品单位名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 单位类型
        /// </summary>
        public int UnitType { get; set; }

        /// <summary>
        /// 换算数量
        /// </summary>
        public decimal? Conversion { get; set; }
    }
}
