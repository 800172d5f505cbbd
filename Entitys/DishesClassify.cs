/*
 * Name and sort order for a dish category; unlike most entities here, it has no TenantId.
 */
using Entitys.Extension;

namespace Entitys
{
    /// <summary>
    /// 菜品分类
    /// </summary>
    public class DishesClassify : EntityBase
    {
        public string Name { get; set; }
        public int Sort { get; set; }
    }
}
