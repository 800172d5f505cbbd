using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Services.Dto.DishesSaleQuantity;

namespace Services.Interfaces
{
    public interface IDishesSaleQuantityService
    {
        /// <summary>
        /// Sale quantity limits, in async form.
        /// </summary>
        Task<List<DishesSaleQuantityDto>> GetListAsync();

        /// <summary>
        /// Blocking form of GetListAsync, for callers that cannot await.
        /// </summary>
        List<DishesSaleQuantityDto> GetList();

        /// <summary>
        /// 设置或取消库存
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<bool> SetCountAsync(SettingDishesSaleQuantityDto dto);

        /// <summary>
        /// 取消库存沽清
        /// </summary>
        /// <param name="dishesId"></param>
        /// <returns></returns>
        Task<bool> CancelInventorySettingAsync(Guid dishesId);

        /// <summary>
        /// 取消所有
        /// </summary>
        /// <returns></returns>
        Task<bool> CancelAllSettingAsync();
    }
}
