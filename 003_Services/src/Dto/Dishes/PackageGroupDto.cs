using System;
using System.Collections.Generic;

namespace Services.Dto.Dishes
{
    /// <summary>
    /// Option group of a set meal. The meaning of RequiredMaxCount, RequiredMinCount and
    /// RequiredCount changes with RequiredType, as their comments describe. RequiredCount is an int
    /// even where it holds an amount.
    /// </summary>
    public class PackageGroupDto
    {
        /// <summary>
        /// 组名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 必选-最大数量 ，自选-最大组数
        /// </summary>
        public int RequiredMaxCount { get; set; }

        /// <summary>
        /// 必选-最小数量 ，自选-最小组数
        /// </summary>
        public int RequiredMinCount { get; set; }

        /// <summary>
        /// 必选-分摊金额 ，自选-选择数量
        /// </summary>
        public int RequiredCount { get; set; }

        /// <summary>
        /// 组类型必选、自选
        /// </summary>
        public int RequiredType { get; set; }

        /// <summary>
        /// 允许组内菜品出现重复数据
        /// </summary>
        public bool IsAllowRepetition { get; set; } = false;

        /// <summary>
        /// 分摊比例
        /// </summary>
        public decimal AmortizationRatio { get; set; }

        /// <summary>
        /// 菜品列表
        /// </summary>
        public List<PackageDishesDto> DishesList { get; set; }

    }
}
