using System;

namespace Services.Dto.Orders
{
    /// <summary>
    /// 菜品折扣操作参数
    /// </summary>
    public class DishesDiscountParamDto
    {
        /// <summary>
        /// 折扣原因
        /// </summary>
        public string[] Reasons { get; set; }

        /// <summary>
        /// 折扣类型（0：金额折扣、1：比率折扣）
        /// </summary>
        public int DiscountType { get; set; }

        /// <summary>
        /// 菜品订单Id
        /// </summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// 菜品Id
        /// </summary>
        public Guid DishesId { get; set; }

        /// <summary>
        /// 折扣值（当折扣类型为0时，此字段为菜品最终售价；当折扣类型为1时，此字段为菜品折扣率）
        /// </summary>
        public decimal DiscountValue { get; set; }

        /// <summary>
        /// 菜品的最终价格（包含规格/做法/口味等价格）
        /// </summary>
        public decimal DiscountAfterValue { get; set; }
    }
}
