/*
 * One ordered portion of a dish within an order. It keeps the dish's name, unit and price together
 * with the chosen specification, taste and practice and their extra prices. Flags mark returned,
 * free, cross-served, package, member-price, temporary and weighed items, and the option lists are
 * kept as JSON strings.
 */
using Common.Enums;
using Entitys.Extension;
using System;

namespace Entitys
{
    /// <summary>
    /// 订单菜品（一份一行）
    /// </summary>
    public class OrderDishes : EntityBase
    {
        public Guid OrderId { get; set; }
        public Guid DishesId { get; set; }
        public string DishesName { get; set; }
        public string DishesUnit { get; set; }
        /// <summary>菜品单价（选中规格的价格）</summary>
        public decimal DishesPrice { get; set; }
        public decimal OriginalPrice { get; set; }
        /// <summary>折扣类型（0 金额 1 比率）</summary>
        public int DiscountType { get; set; }
        /// <summary>
        /// Read together with DiscountType: it is an amount when the type is 0 and a ratio when it
        /// is 1.
        /// </summary>
        public decimal DiscountValue { get; set; }
        public Guid? DishesProcessingId { get; set; }
        public string DishesProcessingName { get; set; }
        public decimal DishesProcessingPrice { get; set; }
        public Guid? DishesPracticeId { get; set; }
        public string DishesPracticeName { get; set; }
        public decimal DishesPracticesPrice { get; set; }
        public Guid? DishesSpecificationId { get; set; }
        public string DishesSpecificationName { get; set; }
        /// <summary>规格列表（List&lt;DishesSpecificationDto&gt; 的 JSON）</summary>
        public string Specifications { get; set; }
        /// <summary>口味做法列表（List&lt;DishesProcessingDto&gt; 的 JSON）</summary>
        public string DishesProcessing { get; set; }
        public bool IsReturn { get; set; }
        public decimal RefundAmount { get; set; }
        public bool IsGive { get; set; }
        /// <summary>是否串菜</summary>
        public bool IsCrossDishes { get; set; }
        public bool IsPackage { get; set; }
        public bool IsMemberPrice { get; set; }
        public bool IsTemporaryDishes { get; set; }
        public bool IsWeigh { get; set; }
        /// <summary>
        /// Nullable, so a row can be stored without a weight.
        /// </summary>
        public decimal? Weight { get; set; }
        public Guid? PackageId { get; set; }
        public Guid? PackageDishesGroupId { get; set; }
        public DateTime? JoinDate { get; set; }
        /// <summary>订单菜品组（同一次点的同一菜品）</summary>
        public string OrderDishesGroup { get; set; }
        public string Remark { get; set; }
        public Guid? PrintDeviceId { get; set; }
        /// <summary>团购券核销码</summary>
        public string GroupCouponVerifyId { get; set; }
        /// <summary>
        /// Stored beside GroupCouponVerifyId for rows settled with a group-buy coupon.
        /// </summary>
        public ExternalPlatformType GroupPlatformType { get; set; }
        public string CreatorBy { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime? LastModificationTime { get; set; }
        public bool IsSync { get; set; }
        public Guid TenantId { get; set; }
    }
}
