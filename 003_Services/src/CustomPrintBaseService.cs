/*
 * Turns a filled custom ticket template into a print job and hands it either straight to a local
 * print client or, as JSON, to a print channel queue. Each job gets a fresh Guid and a view that
 * points the client at the custom template route. Every send method first returns without doing
 * anything when the template has no dish rows. The V1 queue variant also stores the job through
 * the print task service, reusing the job's id, so the stored task and the queued job can be
 * matched. Order number and serial number for that record are read from the template's named
 * attributes.
 */
using Common;
using NLog;
using Services.Dto;
using Services.Dto.CustomPrintTemplate;
using Services.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Enums;

namespace Services
{
    public class CustomPrintBaseService
    {
        private readonly IPrintTaskService _printTaskService;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 构造函数
        /// </summary>
        public CustomPrintBaseService(IPrintTaskService printTaskService)
        {
            _printTaskService = printTaskService;
        }

        /// <summary>
        /// Sends the job directly to the print client at "localhost" instead of the queue, and sets
        /// no copy count.
        /// </summary>
        protected static async Task SendPrintTaskAsync(string deviceName, CustomPrintTemplateDto printData)
        {
            //这里有个坑，会把消费时创建的订单打印了，需要判断是否有菜品，严格验证
            if (!printData.Dishes.Any())
                return;

            var param = new ClientPrintModel<CustomPrintTemplateDto>
            {
                id = Guid.NewGuid(),
                view = new ClientPrintViewModel { type = "vue", content = "/printTemplate/customTemplate" },
                deviceName = deviceName,
                message = printData
            };
            await new ClientV1Helper<CustomPrintTemplateDto>().PrintAsync(param, "localhost");
        }

        /// <summary>
        /// Queues the job as JSON with only a device name, so no copy count is set on it.
        /// </summary>
        protected static async Task SendPrintQueueTaskAsync(string deviceName, CustomPrintTemplateDto printData)
        {
            //这里有个坑，会把消费时创建的订单打印了，需要判断是否有菜品，严格验证
            if (!printData.Dishes.Any())
                return;

            await PrintChannelHelper<CustomPrintTemplateDto>.WriteAsync(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientPrintModel<CustomPrintTemplateDto>
            {
                id = Guid.NewGuid(),
                view = new ClientPrintViewModel { type = "vue", content = "/printTemplate/customTemplate" },
                deviceName = deviceName,
                message = printData
            }));
        }

        /// <summary>
        /// Same queueing as the device-name overload, but the device name and copy count come from
        /// the print strategy.
        /// </summary>
        protected static async Task SendPrintQueueTaskAsync(PrintDevicePurposeTacticsDto purpose, CustomPrintTemplateDto printData)
        {
            //这里有个坑，会把消费时创建的订单打印了，需要判断是否有菜品，严格验证
            if (!printData.Dishes.Any())
                return;

            await PrintChannelHelper<CustomPrintTemplateDto>.WriteAsync(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientPrintModel<CustomPrintTemplateDto>
            {
                id = Guid.NewGuid(),
                view = new ClientPrintViewModel { type = "vue", content = "/printTemplate/customTemplate" },
                deviceName = purpose.DeviceName,
                message = printData,
                copies = purpose.CopiesNumber
            }));
        }

        /// <summary>
        /// Instance method, unlike the other senders, because it needs _printTaskService to record
        /// the job after queueing it.
        /// </summary>
        protected async Task SendPrintQueueTaskV1Async(PrintDevicePurposeTacticsDto purpose, CustomPrintTemplateDto printData)
        {
            //这里有个坑，会把消费时创建的订单打印了，需要判断是否有菜品，严格验证
            if (!printData.Dishes.Any())
                return;

            var printParam = new ClientPrintModel<CustomPrintTemplateDto>
            {
                id = Guid.NewGuid(),
                view = new ClientPrintViewModel { type = "vue", content = "/printTemplate/customTemplate" },
                deviceName = purpose.DeviceName,
                message = printData,
                copies = purpose.CopiesNumber
            };
            // The job is queued before it is recorded, so a failure while recording leaves it
            // queued and printing anyway.
            await PrintChannelHelper<CustomPrintTemplateDto>.WriteAsync(Newtonsoft.Json.JsonConvert.SerializeObject(printParam));
            await WritePrintTaskAsync(printParam, purpose, printData);
        }

        /// <summary>
        /// 记录打印任务
        /// </summary>
        private async Task WritePrintTaskAsync(ClientPrintModel<CustomPrintTemplateDto> printParam, PrintDevicePurposeTacticsDto purpose, CustomPrintTemplateDto printData)
        {
            // Recording errors are logged and swallowed, so the caller's print flow never fails
            // because of the task record.
            try
            {
                // Details joins dish names with commas, e.g. rows "A" and "B" give "A,B".
                // SerialNumber uses the "zh" attribute and falls back to "lsh" when "zh" is
                // missing or its value is null. DisplayName falls back to DeviceName when it is
                // null.
                await _printTaskService.AddAsync(new PrintTaskDto
                {
                    Id = printParam.id.Value,
                    DeviceId = purpose.DeviceId,
                    DisplayName = purpose.DisplayName ?? purpose.DeviceName,
                    Name = purpose.DeviceName,
                    Content = Newtonsoft.Json.JsonConvert.SerializeObject(printParam),
                    Details = string.Join(",", printData.Dishes.Select(x => x.cpm)),
                    TicketType = printData.TicketType,
                    OrderNo = GetPrintAttributesValue(printData, "ddh"),
                    SerialNumber = GetPrintAttributesValue(printData, "zh") ?? GetPrintAttributesValue(printData, "lsh")
                });
            }
            catch (Exception ex)
            {
                _logger.Error("WritePrintTaskAsync error");
                _logger.Error(ex);
            }
        }

        private string GetPrintAttributesValue(CustomPrintTemplateDto printData, string name)
        {
            // Returns the value of the first attribute with that name, or null when no attribute
            // has that name.
            return printData.Attributes.FirstOrDefault(x => x.name == name)?.value;
        }
    }
}
