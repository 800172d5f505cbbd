/*
 * Manages print devices: list all or only enabled ones, and add or modify from a PrintDeviceDto.
 * Delete, stop, enable and test-ticket calls each target one device by its Guid.
 */
using Services.Dto;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    public interface IPrintDeviceService
    {
        Task<List<PrintDeviceDto>> GetListAsync();

        Task<List<PrintDeviceDto>> GetEnableListAsync();

        Task<bool> AddAsync(PrintDeviceDto input);

        Task<bool> Modify(PrintDeviceDto input);

        Task<bool> DeleteAsync(Guid id);
        /// <summary>
        /// 停用
        /// </summary>
        /// <returns></returns>
        Task<bool> StopAsync(Guid id);

        Task<bool> EnableAsync(Guid id);
        //发送测试小票
        Task<bool> SendTestTicketPrintTaskAsync(Guid id);
    }
}
