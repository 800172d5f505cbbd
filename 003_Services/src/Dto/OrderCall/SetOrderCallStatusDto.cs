namespace Services.Dto.OrderCall
{
    /// <summary>
    /// Status 0 means not called and 1 means called.
    /// </summary>
    public class SetOrderCallStatusDto
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// 叫餐状态：0-未叫餐，1-已叫餐
        /// </summary>
        public int Status { get; set; }
    }
}
