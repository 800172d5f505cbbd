using System;

namespace Services.Dto.DishesSaleQuantity
{
    /// <summary>
    /// 菜品限量
    /// </summary>
    public class DishesSaleQuantityDto
    {
        /// <summary>
        /// 菜品Id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// 菜品名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 限量份数
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// 剩余份数
        /// </summary>
        public int ResidueCount { get; set; }

        /// <summary>
        /// 限量设置时间
        /// </summary>
        public DateTime? SaleQuantityControlSettingDate { get; set; }
    }
}
