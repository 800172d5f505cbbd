/*
 * Common shape for order-dish requests, implemented by ReturnDishesDto, SetDishesIsGiveDto and
 * DishesChangeOrderBaseDto.
 */
using System;

namespace Services.Dto.Orders
{
    public interface IOrderDishesOperation
    {
        string OrderNo { get; set; }
        Guid DishesId { get; set; }
        Guid? OrderDishesId { get; set; }
        string OrderDishesGroup { get; set; }
        int Count { get; set; }
    }
}
