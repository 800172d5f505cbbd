/*
 * Prints deposit tickets. SendAsync fetches the usable print strategies for the ticket type and
 * gives each one its copy count. For each strategy that isn't skipped, it loads the template for
 * the ticket type and that device's type, and loads the deposit by id. It maps the deposit dish
 * entities to DTOs, fills the template's named attributes from the deposit and turns the dishes
 * into print rows. The result goes to the base V1 queue sender, which also records the print task.
 * The template object returned by the template service is filled in place.
 */
using AutoMapper;
using Common;
using Entitys;
using NLog;
using Repository;
using Services.Dto;
using Services.Dto.CustomPrint;
using Services.Dto.CustomPrintTemplate;
using Services.Dto.Deposit;
using Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Enums;

namespace Services
{
    /// <summary>
    /// 定金打印
    /// </summary>
    public class CustomPrintDepositService : CustomPrintBaseService, ICustomPrintDepositService
    {
        private readonly IPrintDevicePurposeTacticsService _printDevicePurposeTacticsService;

        private readonly DepositRepository _depositRepository;
        private readonly DepositDishesRepository _depositDishesRepository;
        private readonly IDishesService _dishesService;
        private readonly ICustomPrintTemplateService _customPrintTemplateService;

        /// <summary>
        /// 构造函数
        /// </summary>
        public CustomPrintDepositService(DepositRepository depositRepository, DepositDishesRepository depositDishesRepository,
            IPrintDevicePurposeTacticsService printDevicePurposeTacticsService, IDishesService dishesService, ICustomPrintTemplateService customPrintTemplateService,
            IPrintTaskService printTaskService)
            : base(printTaskService)
        {
            _depositRepository = depositRepository;
            _depositDishesRepository = depositDishesRepository;
            _printDevicePurposeTacticsService = printDevicePurposeTacticsService;
            _dishesService = dishesService;
            _customPrintTemplateService = customPrintTemplateService;
        }

        /// <summary>
        /// 自定义打印发送
        /// </summary>
        public async Task<bool> SendAsync<T>(CustomPrintSendDto dto, List<T> list)
        {
            // If list is not a List<DepositDishes>, depositDishes ends up null and the loop over it
            // later throws.
            var depositDishes = list as List<DepositDishes>;
            // No dining table id is passed, so strategies are matched with a null TableId.
            var purposeList = await GetUsablePurposeTacticsListAsync(dto.TicketType);

            //已队列方式完成打印
            foreach (var item in purposeList)
            {
                // The copy count is derived from the ticket type; a result of -1 means this
                // strategy should not print this ticket.
                item.SetCopiesNumber(dto.TicketType);
                if (item.CopiesNumber == -1) continue;
                // Strategies are processed one after another, each awaited before the next starts.
                await SendForegroundPrintTaskAsync(depositDishes, dto, item);
            }
            return true;
        }

        /// <summary>
        /// 客户端打印发送
        /// </summary>
        private async Task SendForegroundPrintTaskAsync(List<DepositDishes> depositDishes, CustomPrintSendDto dto, PrintDevicePurposeTacticsDto purpose)
        {
            // The template is looked up per strategy because it depends on the device type; a
            // missing template skips only this device.
            var printTemplate = await _customPrintTemplateService.GetTemplateDataAsync(dto.TicketType, purpose.DeviceType);
            if (printTemplate == null)
            {
                return;
            }

            // dto.Id must have a value here. The deposit is reloaded for every strategy that gets
            // this far.
            var deposit = await _depositRepository.GetInfoById(dto.Id.Value);

            var printDishes = new List<DepositDishesDto>();

            var orderDepositDishesDto = new List<DepositDishesDto>();
            // Each DepositDishes entity is converted with AutoMapper, keeping the list's order.
            foreach (var item in depositDishes)
            {
                var mapperDishes = MapperUtil.GetMapper().Map<DepositDishes, DepositDishesDto>(item);
                orderDepositDishesDto.Add(mapperDishes);
            }

            printDishes.Clear();
            printDishes.AddRange(orderDepositDishesDto);

            // Attribute values come from the deposit, while dish rows come from the passed list,
            // not from deposit.Dishes.
            var printParams = await MapCustomPrintTemplate(dto, printTemplate, deposit, printDishes);

            await SendPrintQueueTaskV1Async(purpose, printParams);
        }


        /// <summary>
        /// 获取当前设备的打印策略列表，并且过滤策略合计策略启用时间
        /// </summary>
        private async Task<List<PrintDevicePurposeTacticsDto>> GetUsablePurposeTacticsListAsync(TicketType ticketType, Guid? diningTableId = null)
        {
            //获取策略
            var model = new PrintDevicePurposeTacticsMatchingDto
            {
                TicketType = ticketType,
                TableId = diningTableId,
            };
            return await _printDevicePurposeTacticsService.GetUsablePurposeTacticsListV1Async(model);
        }

        /// <summary>
        /// 构造模板数据
        /// </summary>
        private async Task<CustomPrintTemplateDto> MapCustomPrintTemplate(CustomPrintSendDto dto, CustomPrintTemplateDto templateDto, Deposit deposit, List<DepositDishesDto> depositDishes)
        {
            // Attributes are filled one at a time in template order. Names not handled by
            // SetAttributeValue keep whatever value the template already had.
            foreach (var item in templateDto.Attributes)
            {
                await SetAttributeValue(dto, item, deposit);
            }

            templateDto.Dishes = MapDishesAttributeValue(depositDishes);
            return templateDto;
        }

        /// <summary>
        /// 填充其他打印所需属性
        /// </summary>
        private async Task SetAttributeValue(CustomPrintSendDto dto, CustomPrintTemplateAttribute item, Deposit deposit)
        {
            // Matching is on the exact attribute name. Dates use "yyyy-MM-dd" and times use
            // "yyyy-MM-dd HH:mm"; any other name leaves the value unchanged.
            switch (item.name)
            {
                case "shmc":
                    // The shop name comes from the session's tenant name, not from the deposit.
                    item.value = YtSession<string>.TenantName; break;
                case "ddh":
                    item.value = deposit.DepositNo; break;
                case "dysj":
                    item.value = DateTime.Now.ToString("yyyy-MM-dd HH:mm"); break;
                case "jcrxm":
                    item.value = deposit.Name; break;
                case "jcrsjh":
                    item.value = deposit.Phone; break;
                case "jcsj":
                    item.value = deposit.StartDate.ToString("yyyy-MM-dd"); break;
                case "jcdqsj":
                    item.value = deposit.EndDate.ToString("yyyy-MM-dd"); break;
                case "jcbz":
                    item.value = deposit.Remark; break;
                case "fwy":
                    // Uses the employee name of the deposit's first dish; it is null when Dishes
                    // is null or empty.
                    item.value = deposit.Dishes?.FirstOrDefault()?.EmployeeName; break;
                case "qcsj":
                    // Both "dysj" and "qcsj" get the current local time when the template is
                    // filled.
                    item.value = DateTime.Now.ToString("yyyy-MM-dd HH:mm"); break;
            }
        }

        /// <summary>
        /// 菜品行控制
        /// </summary>
        private List<CustomPrintDishesItemDto> MapDishesAttributeValue(List<DepositDishesDto> depositDishes)
        {
            // Each dish DTO becomes one row carrying only its name and count, in list order. An
            // empty list gives no rows, and the base sender then skips printing.
            var result = new List<CustomPrintDishesItemDto>();
            foreach (var item in depositDishes)
            {
                result.Add(new CustomPrintDishesItemDto
                {
                    cpm = item.DishesName,
                    sl = item.Count
                });
            }
            return result;
        }
    }
}
