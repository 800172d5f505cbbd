/*
 * Prints a test ticket for one device. SendAsync treats dto.Id as a device id and fetches every
 * print strategy for that device. Only the first strategy is used. From it, a fixed template is
 * built with a title, a separator line, the display name, driver name, width and print time, plus
 * one placeholder dish row. The job is queued through the base sender that sets copies from the
 * strategy but does not record a print task.
 */
using Common;
using NLog;
using Services.Dto;
using Services.Dto.CustomPrint;
using Services.Dto.CustomPrintTemplate;
using Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Enums;

namespace Services
{
    public class CustomPrintTestTicketService : CustomPrintBaseService, ICustomPrintTestTicketService
    {
        private readonly IPrintDevicePurposeTacticsService _printDevicePurposeTacticsService;

        /// <summary>
        /// 构造函数
        /// </summary>
        public CustomPrintTestTicketService(IPrintDevicePurposeTacticsService printDevicePurposeTacticsService, IPrintTaskService printTaskService)
            : base(printTaskService)
        {
            _printDevicePurposeTacticsService = printDevicePurposeTacticsService;
        }

        /// <summary>
        /// 自定义打印发送
        /// </summary>
        public async Task<bool> SendAsync<T>(CustomPrintSendDto dto, List<T> list)
        {
            // dto.Id must have a value; it selects the device whose strategies are listed.
            var purposeList = await GetUsablePurposeTacticsListAsync(dto.Id.Value);

            //已队列方式完成打印
            if (purposeList.Any())
                await SendForegroundPrintTaskAsync(purposeList.FirstOrDefault());
            // Returns true whether or not the device had any strategy to print with.
            return true;
        }

        /// <summary>
        /// 客户端打印发送
        /// </summary>
        private async Task SendForegroundPrintTaskAsync(PrintDevicePurposeTacticsDto purpose)
        {
            var printTemplate = await MapCustomPrintTemplate(purpose);

            // This overload queues with the strategy's copy count but writes no print task record,
            // unlike the V1 sender.
            await SendPrintQueueTaskAsync(purpose, printTemplate);
        }

        /// <summary>
        /// 获取当前设备的打印策略列表
        /// </summary>
        private async Task<List<PrintDevicePurposeTacticsDto>> GetUsablePurposeTacticsListAsync(Guid deviceId)
        {
            //获取策略
            return await _printDevicePurposeTacticsService.GetAllPurposeTacticsListAsync(deviceId);
        }

        /// <summary>
        /// 构造模板数据
        /// </summary>
        private async Task<CustomPrintTemplateDto> MapCustomPrintTemplate(PrintDevicePurposeTacticsDto purpose)
        {
            // Width is parsed from the strategy's width text, e.g. "80" gives 80, and non-numeric
            // text throws FormatException. The attribute with an empty name and BoxType.line draws
            // a separator. The display-name and driver-name rows share the name "xsmc", so a
            // lookup by name finds only the first of them.
            return new CustomPrintTemplateDto
            {
                Width = int.Parse(purpose.Width),
                Attributes = new List<CustomPrintTemplateAttribute>
                {
                    new CustomPrintTemplateAttribute { name= "pjmc",value= "测试单",label= "名称",fontSize= 20,fontWeight= 600,isHideTitle= true,justifyContent= "center",lineHeight=22},
                    new CustomPrintTemplateAttribute { name= "",value= "",label= "",fontSize= 20,fontWeight= 600,isHideTitle=false,justifyContent= "left",lineHeight=22,type=BoxType.line },
                    new CustomPrintTemplateAttribute { name= "xsmc",value= purpose.DisplayName,label="名称",fontSize=14,fontWeight=600,isHideTitle=false,justifyContent="left",lineHeight=22,type=BoxType.right },
                    new CustomPrintTemplateAttribute { name= "xsmc",value= purpose.DeviceName,label="驱动名称",fontSize=14,fontWeight=600,isHideTitle=false,justifyContent="left",lineHeight=22,type=BoxType.right },
                    new CustomPrintTemplateAttribute { name= "kd",value= purpose.Width,label="宽度",fontSize=14,fontWeight=600,isHideTitle=false,justifyContent="left",lineHeight=22,type=BoxType.right },
                    new CustomPrintTemplateAttribute { name= "dysj",value= DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),label="打印时间",fontSize=14,fontWeight=600,isHideTitle=false,justifyContent="left",lineHeight=22,type=BoxType.right },
                },
                Dishes = new List<CustomPrintDishesItemDto> {
                    new CustomPrintDishesItemDto
                    {
                        // The single placeholder row keeps the dish list non-empty, so the base
                        // sender's empty-dish check doesn't drop the test ticket.
                        cpm = "测试数据"
                    }
                }
            };
        }
    }
}
