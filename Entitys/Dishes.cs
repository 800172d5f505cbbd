/*
 * A dish row synced from the cloud. Scalar fields cover price, unit, ordering and sale limits.
 * Specifications, tastes, practices and package groups are kept as JSON strings for callers to
 * deserialize.
 */
using Entitys.Extension;
using System;

namespace Entitys
{
    /// <summary>
    /// 菜品（由云端同步）
    /// </summary>
    public class Dishes : EntityBase
    {
        public string Name { get; set; }
        public int MnemonicCode { get; set; }
        public string MemoryPyCode { get; set; }
        public decimal StartPrice { get; set; }
        public string Detail { get; set; }
        public string DishesUnit { get; set; }
        /// <summary>
        /// Nullable, so a dish may have no classification.
        /// </summary>
        public Guid? DishesClassifyId { get; set; }
        public int Status { get; set; }
        public int Sort { get; set; }
        /// <summary>起售份数</summary>
        public int Minimum { get; set; }
        /// <summary>叠加份数</summary>
        public int ProgressiveNum { get; set; }
        public bool IsPackage { get; set; }
        public bool IsWeigh { get; set; }
        /// <summary>
        /// Nullable, so a dish can be stored without a minimum weight.
        /// </summary>
        public decimal? MinimumWeight { get; set; }
        /// <summary>限量份数</summary>
        public int Count { get; set; }
        /// <summary>是否限量售卖</summary>
        public bool IsSaleQuantityControl { get; set; }
        /// <summary>限量设置时间（此后的点单计入已售）</summary>
        public DateTime? SaleQuantityControlSettingDate { get; set; }
        /// <summary>规格（List&lt;DishesSpecificationDto&gt; 的 JSON）</summary>
        public string Specification { get; set; }
        /// <summary>口味做法（List&lt;DishesProcessingDto&gt; 的 JSON）</summary>
        public string Processing { get; set; }
        /// <summary>菜品做法（List&lt;DishesPracticeDto&gt; 的 JSON）</summary>
        public string Practice { get; set; }
        /// <summary>套餐分组（List&lt;PackageGroupDto&gt; 的 JSON）</summary>
        public string Package { get; set; }
        public Guid TenantId { get; set; }
    }
}
