using System;

namespace Services.Dto.Dishes
{
    /// <summary>
    /// 菜品分类
    /// </summary>
    public class DishesClassifyDto
    {
        /// <summary>
        /// 分类Id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// 分类名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int Sort { get; set; }
    }
}
