using Services;
using Common.Enums;

namespace Services.Dto.OrderGroupCoupon
{
    /// <summary>
    /// 团购券
    /// </summary>
    public class OrderGroupCouponDto
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }
        /// <summary>
        /// 团购券支付类型
        /// </summary>
        public ExternalPlatformType Type { get; set; }
        /// <summary>
        /// 券菜品名称
        /// </summary>
        public string DishesName { get; set; }
        /// <summary>
        /// 核销码
        /// </summary>
        public string VerifyId { get; set; }
        /// <summary>
        /// 菜品原价
        /// </summary>
        public decimal DishesPrice { get; set; }
        /// <summary>
        /// 价格
        /// </summary>
        public decimal CouponPayPrice { get; set; }
    }
}
