namespace Services.Dto.Orders
{
    /// <summary>
    /// 取消订单
    /// </summary>
    public class OrderCancelDto
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }
        /// <summary>
        /// 原因
        /// </summary>
        public string Reason { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 废除单是否打印
        /// </summary>
        public bool IsPrintBills { get; set; }
    }
}
