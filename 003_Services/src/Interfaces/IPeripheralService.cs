using Common.Enums;
using Services.Dto;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    /// <summary>
    /// Contract for peripherals such as the cash drawer.
    /// </summary>
    public interface IPeripheralService
    {
        /// <summary>
        /// A null type leaves the list unfiltered by peripheral type.
        /// </summary>
        Task<List<PeripheralDto>> GetListAsync(PeripheralType? type);

        /// <summary>
        /// 获取设备信息
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        Task<PeripheralDto> GetInfoAsync(PeripheralType type);
        Task<bool> AddAsync(PeripheralDto input);
        
        Task<bool> Modify(PeripheralDto input);

        Task<bool> DeleteAsync(Guid id);

        /// <summary>
        /// 停用
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<bool> StopAsync(Guid id);
        /// <summary>
        /// 启用
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<bool> EnableAsync(Guid id);
        /// <summary>
        /// 打开钱箱
        /// </summary>
        /// <returns></returns>
        Task<bool> OpenCashBoxAsync();
    }
}
