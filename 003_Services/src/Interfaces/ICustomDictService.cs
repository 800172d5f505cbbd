using Services.Dto.CustomDict;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    /// <summary>
    /// 自定义字典服务
    /// </summary>
    public interface ICustomDictService
    {
        /// <summary>
        /// 创建或修改
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<bool> SaveOrUpdateAsync(CustomDictDto dto);
        /// <summary>
        /// 获取列表
        /// </summary>
        /// <returns></returns>
        Task<List<CustomDictDto>> GetListAsync();
    }
}
