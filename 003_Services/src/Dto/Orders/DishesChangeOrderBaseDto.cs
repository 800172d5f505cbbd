using System;

namespace Services.Dto.Orders
{
    /// <summary>
    /// Moves Count units of one order dish to ToOrderNo. OrderDishesId and OrderDishesGroup pick
    /// the exact row or package group.
    /// </summary>
    public class DishesChangeOrderBaseDto : OrderBaseDto, IOrderDishesOperation
    {
        /// <summary>
        /// 目标订单号
        /// </summary>
        public string ToOrderNo { get; set; }

        /// <summary>
        /// 订单菜品Id
        /// </summary>
        public Guid? OrderDishesId { get; set; }

        /// <summary>
        /// 订单菜品组（如果有套餐）
        /// </summary>
        public string OrderDishesGroup { get; set; }

        /// <summary>
        /// 菜品数量
        /// </summary>
        public int Count { get; set; }
    }


    /// <summary>
    /// 换台
    /// </summary>
    public class ChangeTableDto
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }
        /// <summary>
        /// 餐台Id
        /// </summary>
        public Guid ToDiningTableId { get; set; }
    }
}
