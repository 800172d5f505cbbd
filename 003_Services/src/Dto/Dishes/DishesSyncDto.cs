using System;
using System.Collections.Generic;

namespace Services.Dto.Dishes
{
    /// <summary>
    /// Catalogue dish as synced per tenant. MinimumWeight is used only when IsWeigh is true.
    /// Package holds data only when IsPackage is true. Minimum and ProgressiveNum together control
    /// the order quantity.
    /// </summary>
    public class DishesSyncDto
    {
        /// <summary>
        /// 菜品Id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// 菜品名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 菜品助记码
        /// </summary>
        public int MnemonicCode { get; set; }

        /// <summary>
        /// 菜品拼音简写
        /// </summary>
        public string MemoryPyCode { get; set; }

        /// <summary>
        /// 菜品起售价
        /// </summary>
        public decimal StartPrice { get; set; }

        /// <summary>
        /// 菜品介绍
        /// </summary>
        public string Detail { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string DishesUnit { get; set; }

        /// <summary>
        /// 菜品分类id
        /// </summary>
        public Guid? DishesClassifyId { get; set; }

        /// <summary>
        /// 菜品标签
        /// </summary>
        public string[] Labels { get; set; }

        /// <summary>
        /// 库存
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// 菜品规格
        /// </summary>
        public List<DishesSpecificationDto> DishesSpecification { get; set; }
        /// <summary>
        /// 做法信息
        /// </summary>
        public List<DishesPracticeDto> DishesPracticeRelation { get; set; }
        /// <summary>
        /// 加工信息
        /// </summary>
        public List<DishesProcessingDto> DishesProcessingRelation { get; set; }

        /// <summary>
        /// 租户id
        /// </summary>
        public Guid TenantId { get; set; }
        /// <summary>
        /// 菜品启/停售状态
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 菜品起点份数
        /// </summary>
        public int Minimum { get; set; } = 0;
        /// <summary>
        /// 菜品叠加数量
        /// </summary>
        public int ProgressiveNum { get; set; }


        /// <summary>
        /// 是否套餐
        /// </summary>
        public bool IsPackage { get; set; }

        /// <summary>
        /// 套餐
        /// </summary>
        public List<PackageGroupDto> Package { get; set; }

        /// <summary>
        /// 菜排序
        /// </summary>
        public int Sort { get; set; }

        /// <summary>
        /// 菜最小称重数量
        /// </summary>
        public decimal? MinimumWeight { get; set; }

        /// <summary>
        /// 是否称重
        /// </summary>
        public bool IsWeigh { get; set; }

    }
    /// <summary>
    /// Cooking style option. VariationType picks how VariationPrice changes the price: 0 adds it, 1
    /// subtracts it, and 2 adds it per portion. For example, a price of 10 with a VariationPrice of
    /// 2 gives 12 under type 0, 8 under type 1, and 12 per portion under type 2.
    /// </summary>
    public class DishesPracticeDto
    {
        /// <summary>
        /// 菜品对应的做法id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// 做法名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 变量类型 0、加价金额 1、减价金额 2、每份加X元
        /// </summary>
        public int VariationType { get; set; } = 0;

        /// <summary>
        /// 变量金额
        /// </summary>
        public decimal VariationPrice { get; set; }

        /// <summary>
        /// 菜品做法组
        /// </summary>
        public string DishesPracticeGroup { get; set; }

        /// <summary>
        /// 菜品做法组名
        /// </summary>
        public string GroupName { get; set; }
    }
    /// <summary>
    /// Size option. Cost, MemberPrice and BasicPrice are independent decimals.
    /// </summary>
    public class DishesSpecificationDto
    {
        /// <summary>
        /// 菜品规格表id
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// 菜品规格名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 成本价
        /// </summary>
        public decimal Cost { get; set; }
        /// <summary>
        /// 会员价格
        /// </summary>
        public decimal MemberPrice { get; set; }
        /// <summary>
        /// 菜品规格的基础价格 原金额
        /// </summary>
        public decimal BasicPrice { get; set; }
    }
    /// <summary>
    /// Dish shape used by the POS. It has the same core as DishesSyncDto, but some list names
    /// differ, such as Specifications compared with DishesSpecification, so mapping between them
    /// needs explicit rules.
    /// </summary>
    public class DishesDto
    {
        /// <summary>
        /// 菜品Id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// 菜品名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 菜品助记码
        /// </summary>
        public int MnemonicCode { get; set; }

        /// <summary>
        /// 菜品起售价
        /// </summary>
        public decimal StartPrice { get; set; }

        /// <summary>
        /// 菜品介绍
        /// </summary>
        public string Detail { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string DishesUnit { get; set; }

        /// <summary>
        /// 菜品分类id
        /// </summary>
        public Guid? DishesClassifyId { get; set; }

        /// <summary>
        /// 菜品分类顺序
        /// </summary>
        public int DishesClassifySort { get; set; }

        /// <summary>
        /// 菜品标签
        /// </summary>
        public string[] Labels { get; set; }

        /// <summary>
        /// 库存
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// 是否销量控制
        /// </summary>
        public bool IsSaleQuantityControl { get; set; } = false;

        /// <summary>
        /// 菜品起订数量
        /// </summary>
        public int Minimum { get; set; } = 0;

        /// <summary>
        /// 菜品叠加数量
        /// </summary>
        public int ProgressiveNum { get; set; }

        /// <summary>
        /// Size, cooking style and processing options. They may be null when not loaded.
        /// </summary>
        public List<DishesSpecificationDto> Specifications { get; set; }
        public List<DishesPracticeDto> DishesPractices { get; set; }
        public List<DishesProcessingDto> DishesProcessing { get; set; }

        /// <summary>
        /// Null when sale quantity control has never been set.
        /// </summary>
        public DateTime? SaleQuantityControlSettingDate { get; set; }

        /// <summary>
        /// 是否套餐
        /// </summary>
        public bool IsPackage { get; set; }

        /// <summary>
        /// 套餐
        /// </summary>
        public List<PackageGroupDto> Package { get; set; }

        /// <summary>
        /// 套餐菜品id
        /// </summary>
        public Guid? PackageId { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int Sort { get; set; }

        /// <summary>
        /// 菜最小称重数量
        /// </summary>
        public decimal? MinimumWeight { get; set; }

        /// <summary>
        /// 是否称重
        /// </summary>
        public bool IsWeigh { get; set; }

    }

    /// <summary>
    /// Processing option. Price is a string and must be parsed before any arithmetic.
    /// </summary>
    public class DishesProcessingDto
    {
        /// <summary>
        /// 菜品对应的加工id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// 加工名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 加工价格
        /// </summary>
        public string Price { get; set; }

        /// <summary>
        /// 加工组
        /// </summary>
        public string DishesProcessingGroup { get; set; }

        /// <summary>
        /// 加工组名
        /// </summary>
        public string DishesProcessingGroupName { get; set; }
    }
}
