/*
 * Peripheral and print-tactic DTOs plus small request shapes. PrintDevicePurposeTacticsDto ties a
 * device to a print purpose and carries TicketConfig, a JSON list of
 * PrintDevicePurposeTacticsConfigDto entries. SetCopiesNumber reads that list to set CopiesNumber
 * for one ticket type, falling back to one copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Common.Enums;
using Entitys;
using Newtonsoft.Json;

namespace Services.Dto
{
    /// <summary>
    /// Only a nullable Id; BasePrintDto has the same shape.
    /// </summary>
    public class BaseDto
    {
        public System.Guid? Id { get; set; }
    }

    /// <summary>
    /// A connected peripheral: port, MAC, model number, type and on/off Status.
    /// </summary>
    public class PeripheralDto
    {
        public System.Guid? Id { get; set; }

        public string Name { get; set; }

        public string Port { get; set; }

        /// <summary>
        /// 外设类型
        /// </summary>
        public PeripheralType PeripheralType { get; set; }

        public string Mac { get; set; }

        /// <summary>
        /// CAD-11
        /// </summary>
        public string ModelNumber { get; set; }

        public bool Status { get; set; }
    }

    public class BasePrintDto
    {
        public System.Guid? Id { get; set; }
    }

    /// <summary>
    /// Width and Height are strings here, while PrintDeviceDto keeps them as int.
    /// </summary>
    public class PrintDevicePurposeTacticsDto
    {
        public System.Guid? Id { get; set; }

        public System.Guid DeviceId { get; set; }

        public string Name { get; set; }

        public PrintDevicePurposeType PurposeType { get; set; }

        public bool IsMerge { get; set; }

        public bool IsSplit { get; set; }

        /// <summary>
        /// 菜品分类拆分
        /// </summary>
        public bool IsClassSplit { get; set; }

        public string Tickets { get; set; }

        public string Areas { get; set; }

        /// <summary>
        /// 应用区域
        /// </summary>
        public string AreaText { get; set; }

        /// <summary>
        /// Pos机名称
        /// </summary>
        public string DeviceName { get; set; }
        
        /// <summary>
        /// Pos机显示名称
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Pos机类型
        /// </summary>
        public int DeviceType { get; set; }
        
        /// <summary>
        /// 宽度
        /// </summary>
        public string Width { get; set; }
        
        /// <summary>
        /// 高度
        /// </summary>
        public string Height { get; set; }

        public bool Status { get; set; }

        /// <summary>
        /// 邀请1，厨打金额归属:0默认;1归属
        /// </summary>
        public int SourceType { get; set; }

        public string Dishes { get; set; }

        /// <summary>
        /// Dishes解析字段
        /// </summary>
        public string DishesText { get; set; }

        /// <summary>
        /// 小票配置信息
        /// </summary>
        public string TicketConfig { get; set; }

        /// <summary>
        /// 份数，用于同一个打印机部署多个方案份数不一致问题
        /// </summary>
        public int CopiesNumber { get; set; }


        /// <summary>
        /// Example: TicketConfig [{"TicketType":2,"CopiesNumber":3}] gives 3 for a ticket type
        /// whose value is 2 and 1 for any other; blank, "[]" or "null" also give 1.
        /// </summary>
        public  void  SetCopiesNumber(TicketType ticketType)
        {
            if (!string.IsNullOrWhiteSpace(TicketConfig))
            {
                // Text that is not a JSON list of entries makes Newtonsoft throw, and CopiesNumber
                // then keeps its old value.
                var data = JsonConvert.DeserializeObject<List<PrintDevicePurposeTacticsConfigDto>>(TicketConfig);
                // 空列表或 null 同样默认打印一份
                CopiesNumber = 1;
                if (data?.Any() == true)
                {
                    // Matches on the enum's int value; if several entries share a type, the first
                    // one wins.
                    CopiesNumber = data.FirstOrDefault(x => x.TicketType == (int)ticketType)?.CopiesNumber ?? 1;
                }
            }
            else
            {
                // 默认打印一份
                CopiesNumber = 1;
            }
        }
    }

    public class PrintDevicePurposeTacticsRequestDto
    {
        public System.Guid DeviceId { get; set; }
    }

    /// <summary>
    /// Adds print filters to the paging, keyword and date fields of BaseRequestDto.
    /// </summary>
    public class PrintTaskRequestDto : BaseRequestDto
    {
        public System.Guid? PrintId { get; set; }

        public int TicketType { get; set; }

        public System.Guid? PosDeviceId { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }
    }

    /// <summary>
    /// Sets Status for one item by Id.
    /// </summary>
    public class PrintDevicePurposeStatusSettingDto
    {
        public System.Guid Id { get; set; }

        public bool Status { get; set; }
    }
}
