/*
 * A group-buy coupon redeemed on an order, linked by the OrderNo text rather than by an Id, with
 * its verify code, the dish it covered and the coupon's paid amount.
 */
using Entitys.Extension;

namespace Entitys
{
    /// <summary>
    /// 订单使用的团购券
    /// </summary>
    public class OrderGroupCoupon : EntityBase
    {
        public string OrderNo { get; set; }
        /// <summary>核销码</summary>
        public string VerifyId { get; set; }
        public string DishesName { get; set; }
        public decimal DishesPrice { get; set; }
        public decimal CouponPayPrice { get; set; }
    }
}
