namespace Services.Dto.Orders
{
    /// <summary>
    /// 菜品退菜
    /// </summary>
    public class ReturnDishesDto : OrderBaseDto, IOrderDishesOperation
    {
        /// <summary>
        /// 退菜原因
        /// </summary>
        public string Reason { get; set; }
        /// <summary>
        /// 退菜备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 退菜数量
        /// </summary>
        public int Count { get; set; } = 1;

        /// <summary>
        /// 订单菜品Id
        /// </summary>
        public System.Guid? OrderDishesId { get; set; }
        /// <summary>
        /// 订单菜品组（如果有套餐）
        /// </summary>
        public string OrderDishesGroup { get; set; }
    }
}
