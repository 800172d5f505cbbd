namespace Services.Dto.Orders
{
    /// <summary>
    /// 合并订单
    /// </summary>
    public class MergeOrderDto
    {
        /// <summary>
        /// 当前订单号
        /// </summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// 目标订单号
        /// </summary>
        public string ToOrderNo { get; set; }
    }
}
