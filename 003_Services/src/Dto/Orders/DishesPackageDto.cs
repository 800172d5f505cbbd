namespace Services.Dto.Orders
{
    /// <summary>
    /// Marks the listed dishes of OrderNo for takeaway packing, by dish Id.
    /// </summary>
    public class DishesPackageDto
    {
        /// <summary>
        /// 订单Id
        /// </summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// 套餐菜品id列表
        /// </summary>
        public System.Guid[] DishesIds { get; set; }
    }
}
