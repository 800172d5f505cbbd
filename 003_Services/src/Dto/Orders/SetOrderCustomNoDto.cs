namespace Services.Dto.Orders
{
    /// <summary>
    /// 设置订单自定义号
    /// </summary>
    public class SetOrderCustomNoDto
    {
        /// <summary>
        /// 自定义号
        /// </summary>
        public string CustomNo { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }
    }
}
