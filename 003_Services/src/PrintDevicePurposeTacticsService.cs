/*
 * Reads and updates print-device output tactics, which are PrintDevicePurposeTactics rows each
 * tied to a device and a purpose type. SettingAsync and SetStatusAsync load one row by key, copy
 * input fields onto it and save it. The query methods filter rows by tenant, enabled state, table
 * area and ticket type, then map them to DTOs. The two GetUsable methods split devices by
 * PrintDevice.Version: null or 0 goes to the first method and 1 to the V1 method, which also skips
 * the receipt width adjustment.
 */
using Common;
using Common.Enums;
using Entitys;
using Repository;
using Services.Dto;
using Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Services
{
    /// <summary>
    /// 打印设备输出策略比如哪些台位可以输出出品单
    /// </summary>
    public class PrintDevicePurposeTacticsService : IPrintDevicePurposeTacticsService
    {
        private readonly PrintDevicePurposeTacticsRepository _repository;

        public PrintDevicePurposeTacticsService(PrintDevicePurposeTacticsRepository repository) 
        { 
            _repository = repository;
        }


        public async Task<bool> SettingAsync(PrintDevicePurposeTacticsDto input)
        {
            // Any purpose other than TableOrder is treated as Kitchen, so only those two types are
            // looked up and saved.
            input.PurposeType = input.PurposeType == PrintDevicePurposeType.TableOrder ? input.PurposeType : PrintDevicePurposeType.Kitchen;
            var data = await _repository.GetSingleAsync(x => x.DeviceId == input.DeviceId && x.PurposeType == input.PurposeType && x.TenantId == YtSession<System.Guid>.TenantId);
            data.LastModificationTime = DateTime.Now;
            data.IsMerge = input.IsMerge;
            data.IsClassSplit = input.IsClassSplit;
            // Areas and Dishes are overwritten only when non-blank, so a blank input keeps the
            // stored value. The other fields below are always copied from the input.
            if (!string.IsNullOrWhiteSpace(input.Areas))
            {
                data.Areas = input.Areas;
            }
            if (!string.IsNullOrWhiteSpace(input.Dishes))
            {
                data.Dishes = input.Dishes;
            }
            data.IsSplit = input.IsSplit;
            data.SourceType = input.SourceType;
            data.TicketConfig = input.TicketConfig;
            return await _repository.UpdateAsync(data);

        }

        public async Task<PrintDevicePurposeTacticsDto> GetAsync(Guid deviceId, PrintDevicePurposeType purposeType)
        {
            // Matches on device and purpose only, without the tenant filter the other methods
            // apply.
            var tactics = await _repository.GetSingleAsync(x => x.DeviceId == deviceId && x.PurposeType == purposeType);
            return MapperUtil.GetMapper().Map<PrintDevicePurposeTactics,PrintDevicePurposeTacticsDto>(tactics); 
        }

        public async Task<bool> SetStatusAsync(PrintDevicePurposeStatusSettingDto input)
        {
            var data = await _repository.GetSingleAsync(x=>x.Id==input.Id && x.TenantId == YtSession<System.Guid>.TenantId);
            data.Status = input.Status;
            return await _repository.UpdateAsync(data);
        }

        /// <summary>
        /// 饭局微服务 根据单类型和台位查找可用的输出方式
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<List<PrintDevicePurposeTacticsDto>> GetUsablePurposeTacticsListAsync(PrintDevicePurposeTacticsMatchingDto input)
        {
            int ticketType = (int)input.TicketType;
            var data = await _repository.AsQueryable()
                .Includes(x=>x.PrintDevice)
                .Where(x => x.TenantId == YtSession<System.Guid>.TenantId)
                .Where(x => x.Status == true && x.PrintDevice.Status==PrintDeviceStatus.Enable)
                .WhereIF(input.TableId != null, x => ((x.Areas.Contains(input.TableId.ToString())) || string.IsNullOrWhiteSpace(x.Areas)))
                .Where(x=>x.PrintDevice.Version == null || x.PrintDevice.Version == 0)
                .ToListAsync();
            // This filter runs in memory after the query. Tickets is split on commas and must
            // contain the ticket type number as a whole element, so Tickets "2,13" matches type 13
            // but not type 1.
            data = data.Where(x => x.Tickets.Split(',').Contains(ticketType.ToString())).ToList();
            var result = MapperUtil.GetMapper().Map<List<PrintDevicePurposeTactics>, List<PrintDevicePurposeTacticsDto>>(data);
            foreach (var item in result)
            {
                if (item.DeviceType == (int)PrintDeviceType.Receipt)
                {
                    // Receipt printers get Width reduced by 18 in the returned DTO, so "80"
                    // becomes "62". int.Parse throws if Width is not an integer string.
                    item.Width = (int.Parse(item.Width) - 18).ToString();
                }
            }
            return result;
        }

        
        /// <summary>
        /// 饭局微服务 根据单类型和台位查找可用的输出方式 使用扩展器
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<List<PrintDevicePurposeTacticsDto>> GetUsablePurposeTacticsListV1Async(PrintDevicePurposeTacticsMatchingDto input)
        {
            int ticketType = (int)input.TicketType;
            var data = await _repository.AsQueryable()
                .Includes(x => x.PrintDevice)
                .Where(x => x.TenantId == YtSession<System.Guid>.TenantId)
                .Where(x => x.Status == true && x.PrintDevice.Status == PrintDeviceStatus.Enable)//查找打印设备对应的这个台位和这个类型时都启用的
                .WhereIF(input.TableId != null, x => ((x.Areas.Contains(input.TableId.ToString())) || string.IsNullOrWhiteSpace(x.Areas)))
                .Where(x=>x.PrintDevice.Version==1)
                .ToListAsync();
            data = data.Where(x => x.Tickets.Split(',').Contains(ticketType.ToString())).ToList();
            return MapperUtil.GetMapper().Map<List<PrintDevicePurposeTactics>, List<PrintDevicePurposeTacticsDto>>(data);
        }



        public async Task<List<PrintDevicePurposeTacticsDto>> GetListAsync(Guid deviceId)
        {
            // Lists by device id alone, with no tenant or status filter.
            var data = await _repository.GetListAsync(x=>x.DeviceId == deviceId);
            return MapperUtil.GetMapper().Map<List<PrintDevicePurposeTactics>,List<PrintDevicePurposeTacticsDto>>(data);
        }

        /// <summary>
        /// 饭局微服务:获取指定打印机设备对应的打印策略输出方式
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public async Task<List<PrintDevicePurposeTacticsDto>> GetAllPurposeTacticsListAsync(Guid deviceId)
        {
            // Includes loads each row's PrintDevice for the mapping. Unlike GetListAsync, this
            // also restricts rows to the session tenant, and it keeps disabled rows.
            var data = await _repository.AsQueryable()
                .Includes(x => x.PrintDevice)
                .Where(x => x.TenantId == YtSession<System.Guid>.TenantId)
                .Where(x => x.DeviceId == deviceId)
                .ToListAsync();
            return MapperUtil.GetMapper().Map<List<PrintDevicePurposeTactics>, List<PrintDevicePurposeTacticsDto>>(data);
        }
    }
}
