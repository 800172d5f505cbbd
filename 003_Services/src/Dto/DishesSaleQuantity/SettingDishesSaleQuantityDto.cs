/*
 * Sets a sale quantity Count for the dish named by DishesId.
 */
using System;

namespace Services.Dto.DishesSaleQuantity
{
    public class SettingDishesSaleQuantityDto
    {
       public Guid DishesId { get; set; }
       public int Count  { get; set; }
    }
}
