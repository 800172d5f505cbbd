namespace Services.Dto.Orders
{
    /// <summary>
    /// 菜品转赠
    /// </summary>
    public class SetDishesIsGiveDto : OrderBaseDto, IOrderDishesOperation
    {
        /// <summary>
        /// 赠送原因
        /// </summary>
        public string Reason { get; set; }
        /// <summary>
        /// 赠送备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 赠送数量
        /// </summary>
        public int Count { get; set; }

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
