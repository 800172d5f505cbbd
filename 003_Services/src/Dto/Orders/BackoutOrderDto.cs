namespace Services.Dto.Orders
{
    /// <summary>
    /// Order cancellation request. Reason and Remark are separate fields.
    /// </summary>
    public class BackoutOrderDto: OrderBaseDto
    {
        /// <summary>
        /// 撤销原因
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

    }
}
