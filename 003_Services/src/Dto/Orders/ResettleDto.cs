namespace Services.Dto.Orders
{
    /// <summary>
    /// Request to settle a finished order again, identified by OrderNo.
    /// </summary>
    public class ResettleDto
    {
        /// <summary>
        /// 重结原因
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// 重结备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }
    }
}
