/*
 * Supplies the OrderNo and DishesId members that IOrderDishesOperation implementers inherit.
 */
using System;

namespace Services.Dto.Orders
{
    /// <summary>
    /// 订单基础DTO
    /// </summary>
    public class OrderBaseDto
    {
        public string OrderNo { get; set; }
        public Guid DishesId { get; set; }
    }
}
