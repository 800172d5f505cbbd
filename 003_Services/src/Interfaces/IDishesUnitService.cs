using Services.Dto.DishesUnit;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    /// <summary>
    /// 菜品单位服务
    /// </summary>
    public interface IDishesUnitService
    {
        /// <summary>
        /// 创建或修改菜品单位
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<bool> SaveOrUpdateAsync(DishesUnitDto dto);
        /// <summary>
        /// 获取列表
        /// </summary>
        /// <returns></returns>
        Task<List<DishesUnitDto>> GetListAsync();
    }
}
