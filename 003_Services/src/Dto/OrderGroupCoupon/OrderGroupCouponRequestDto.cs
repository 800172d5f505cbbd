namespace Services.Dto.OrderGroupCoupon
{
    /// <summary>
    /// Required parameter to check group coupon order is locked. 
    /// Required parameter to check group coupon order is printed.
    /// </summary>
    public class OrderGroupCouponRequestDto : Services.Dto.BaseRequestDto
    {
        /// <summary>
        /// order no
        /// </summary>
        public string OrderNo { get; set; }
    }
}
