using System;

namespace Services.Dto.Dishes
{
    /// <summary>
    /// One dish inside a set meal. It inherits every DishesDto field, so Count and Sort shadow the
    /// inherited members of the same name. AmortizationRatio sets this dish's share of the set
    /// price.
    /// </summary>
    public class PackageDishesDto:DishesDto
    {

        /// <summary>
        /// 菜品id
        /// </summary>
        public Guid DishesId { get; set; }

        /// <summary>
        /// 规格组id
        /// </summary>
        public Guid? DishesSpecificationId { get; set; }

        /// <summary>
        /// 分摊占比
        /// </summary>
        public decimal AmortizationRatio { get; set; }

        /// <summary>
        /// 菜品分摊金额 （显示备用）
        /// </summary>
        public decimal AmortizationPrice { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int Sort { get; set; }

        /// <summary>
        /// 组id
        /// </summary>
        public Guid? PackageDishesGroupId { get; set; }

        /// <summary>
        /// 套餐id
        /// </summary>
        public Guid? PackageId { get; set; }


        /// <summary>
        /// 规格名称
        /// </summary>
        public string DishesSpecificationName { get; set; }

        /// <summary>
        /// 份数
        /// </summary>
        public int Number { get; set; } = 0;
    }
     
}
