using Common.Enums;
using Services.Dto;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    /// <summary>
    /// Contract for print device purpose tactics, which control what each printer is used for.
    /// </summary>
    public interface IPrintDevicePurposeTacticsService
    {
        /// <summary>
        /// 设置打印设备用途策略
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<bool> SettingAsync(PrintDevicePurposeTacticsDto input);
        /// <summary>
        /// 获取打印设备用途策略
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="purposeType"></param>
        /// <returns></returns>
        Task<PrintDevicePurposeTacticsDto> GetAsync(Guid deviceId, PrintDevicePurposeType purposeType);
        /// <summary>
        /// 设置使用状态
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<bool> SetStatusAsync(PrintDevicePurposeStatusSettingDto input);
        /// <summary>
        /// 获取可用的用途策略
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<List<PrintDevicePurposeTacticsDto>> GetUsablePurposeTacticsListAsync(PrintDevicePurposeTacticsMatchingDto input);

        /// <summary>
        /// 获取可用的用途策略V1
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<List<PrintDevicePurposeTacticsDto>> GetUsablePurposeTacticsListV1Async(PrintDevicePurposeTacticsMatchingDto input);
        /// <summary>
        /// 获取打印设备用途策略列表
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        Task<List<PrintDevicePurposeTacticsDto>> GetListAsync(Guid deviceId);
        /// <summary>
        /// 获取全部的打印设备用途策略列表
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        Task<List<PrintDevicePurposeTacticsDto>> GetAllPurposeTacticsListAsync(Guid deviceId);
    }
}
