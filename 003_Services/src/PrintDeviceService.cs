/*
 * Manages the current tenant's print devices together with their purpose tactics, the per-device
 * rules holding which ticket numbers a device prints. Adding a device inserts it first and then
 * two tactics built from fixed ticket lists, each with a JSON ticket config made by
 * MapTicketConfigListString. Deleting a device removes its tactics after the device row is gone.
 * Listing loads tactics through Includes, and GetEnableListAsync narrows the list to enabled
 * devices with an active Kitchen tactic. Test tickets are handed to the custom print test ticket
 * service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using Entitys;
using Repository;
using Repositorys;
using SqlSugar;
using Services.Dto;
using Services.Dto.CustomPrint;
using Services.Interfaces;
using System.Linq;
using Common.Enums;
using Newtonsoft.Json;

namespace Services {
    public class PrintDeviceService : IPrintDeviceService {
        private readonly PrintDeviceRepository _repository;
        private readonly PrintDevicePurposeTacticsRepository _printDevicePurposeTacticsRepository;
        private readonly ICustomPrintTestTicketService _customPrintTestTicketService;

        public PrintDeviceService(PrintDeviceRepository repository, PrintDevicePurposeTacticsRepository printDevicePurposeTacticsRepository,ICustomPrintTestTicketService customPrintTestTicketService) {
            _repository = repository;
            _printDevicePurposeTacticsRepository = printDevicePurposeTacticsRepository;
            _customPrintTestTicketService = customPrintTestTicketService;
        }

        /// <summary>
        /// 获取打印设备列表
        /// </summary>
        public async Task<List<PrintDeviceDto>> GetListAsync() {
            var entity = await _repository.AsQueryable().Includes(x => x.PurposeTactics).Where(x => x.TenantId == YtSession<Guid>.TenantId).ToListAsync();
            return MapperUtil.GetMapper().Map<List<PrintDevice>, List<PrintDeviceDto>>(entity);
        }

        public async Task<List<PrintDeviceDto>> GetEnableListAsync() {
            // A device qualifies only if it is enabled and at least one of its tactics is both
            // active and of Kitchen purpose; a disabled Kitchen tactic alone does not count.
            var entity = await _repository.AsQueryable().Includes(x => x.PurposeTactics).Where(x => x.TenantId == YtSession<Guid>.TenantId)
                .Where(x=>x.Status==PrintDeviceStatus.Enable)
                .Where(x=>x.PurposeTactics.Any(p=>p.Status==true&&p.PurposeType==PrintDevicePurposeType.Kitchen)).ToListAsync();
            return MapperUtil.GetMapper().Map<List<PrintDevice>, List<PrintDeviceDto>>(entity);
        }

        public async Task<bool> AddAsync(PrintDeviceDto input) {
            //默认启用
            var entity = MapperUtil.GetMapper().Map<PrintDeviceDto, PrintDevice>(input);
            entity.Status = PrintDeviceStatus.Enable;
            // InsertReturnEntityAsync is used because the tactics below need the Id of the stored
            // device.
            var insertEntity= await _repository.InsertReturnEntityAsync(entity);
            string tickets = "1,2,3,4,5,6,7,8,13";
            string ticketKitchen = "6,9,10,11,12";



            // Every new device gets two routing rules: a general one with PurposeType TableOrder and a
            // Kitchen one.
            List<PrintDevicePurposeTactics> purposeTacticsList = new List<PrintDevicePurposeTactics>() {
                new PrintDevicePurposeTactics() {
                    DeviceId = insertEntity.Id,
                    PurposeType = PrintDevicePurposeType.TableOrder,
                    Tickets = tickets,
                    TicketConfig = MapTicketConfigListString(tickets)
                }
            };

            // The kitchen rule merges tickets by default. Its TicketConfig is built from the same
            // list as Tickets, so the two stay in step.
            var kitchenTactics = new PrintDevicePurposeTactics()
            {
                DeviceId = insertEntity.Id,
                PurposeType = PrintDevicePurposeType.Kitchen,
                Tickets = ticketKitchen,
                IsMerge = true,
                TicketConfig = MapTicketConfigListString(ticketKitchen)
            };

            // Label printers swap the kitchen list for "3,9" and turn on IsSplit with IsClassSplit
            // off; other device types keep the list above.
            if (input.DeviceType == PrintDeviceType.LabelPrinting)
            {
                kitchenTactics.IsClassSplit = false;
                kitchenTactics.IsSplit = true;
                // TicketConfig follows the replaced Tickets.
                kitchenTactics.Tickets = "3,9";
                kitchenTactics.TicketConfig = MapTicketConfigListString(kitchenTactics.Tickets);
            }
            purposeTacticsList.Add(kitchenTactics);



            // The returned value is the tactics insert result; the device row is already stored
            // when this runs.
            return await _printDevicePurposeTacticsRepository.InsertRangeAsync(purposeTacticsList);
        }

        /// <summary>
        /// 修改打印设备
        /// </summary>
        public async Task<bool> Modify(PrintDeviceDto input) {
            var entity = await _repository.GetSingleAsync(x => x.Id == input.Id && x.TenantId == YtSession<Guid>.TenantId);
            // The stored name is copied onto the input first, so Modify never changes a device's
            // name.
            input.Name = entity.Name;
            entity = MapperUtil.GetMapper().Map<PrintDeviceDto, PrintDevice>(input, entity);
            return await _repository.UpdateAsync(entity);
        }

        /// <summary>
        /// 停用
        /// </summary>
        public async Task<bool> StopAsync(Guid id) {
            var entity = await _repository.GetSingleAsync(x => x.Id == id && x.TenantId == YtSession<Guid>.TenantId);
            entity.Status = PrintDeviceStatus.UnEnable;
            return await _repository.UpdateAsync(entity);
        }

        /// <summary>
        /// 启用
        /// </summary>
        public async Task<bool> EnableAsync(Guid id) {
            var entity = await _repository.GetSingleAsync(x => x.Id == id && x.TenantId == YtSession<Guid>.TenantId);
            entity.Status = PrintDeviceStatus.Enable;
            return await _repository.UpdateAsync(entity);
        }

        /// <summary>
        /// 删除打印设备
        /// </summary>
        public async Task<bool> DeleteAsync(Guid id) {
            var res = await _repository.DeleteAsync(x => x.Id == id && x.TenantId == YtSession<Guid>.TenantId);
            if (res) {
                // Tactics are removed only after the tenant-filtered device delete succeeds, which
                // is why this delete needs only the device id.
                await _printDevicePurposeTacticsRepository.DeleteAsync(x => x.DeviceId == id);
            }
            return res;
        }
        /// <summary>
        /// 发送打印任务
        /// </summary>
        public async Task<bool> SendTestTicketPrintTaskAsync(Guid id) {
            await _customPrintTestTicketService.SendAsync<string>(new CustomPrintSendDto() {
                Id = id,
            },new List<string>(){});
            // Returns true once the send call completes; a failure reaches the caller only as an
            // exception from that call.
            return true;
        } 
        /// <summary>
        /// 映射打印单据
        /// </summary>
        private string MapTicketConfigListString(string tickets) {
            // Each comma-separated entry becomes one config with one copy. For example, "3,9"
            // gives two entries, TicketType 3 and TicketType 9, each with CopiesNumber 1,
            // serialized as a JSON array. An entry that is not an integer makes Int32.Parse throw.
            var configArrays = tickets.Split(',').Select(x => new PrintDevicePurposeTacticsConfigDto() {
                TicketType = Int32.Parse(x),
                CopiesNumber = 1
            });
            return JsonConvert.SerializeObject(configArrays);
        }
    }
}
