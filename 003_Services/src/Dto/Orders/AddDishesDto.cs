using System.Collections.Generic;

namespace Services.Dto.Orders
{
    /// <summary>
    /// 加菜
    /// </summary>
    public class AddDishesDto
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 菜品
        /// </summary>
        public List<OrderDishesDto> Dishes { get; set; }
    }
}
