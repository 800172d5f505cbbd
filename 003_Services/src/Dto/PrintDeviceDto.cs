/*
 * Printer settings: name and alias, type, status, width and height, version, and the list of
 * purpose tactics attached to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Common.Enums;
using Newtonsoft.Json;

namespace Services.Dto
{
    public class PrintDeviceDto
    {
        public System.Guid? Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 别名
        /// </summary>
        public string DisplayName { get; set; }

        public PrintDeviceType DeviceType { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public PrintDeviceStatus Status { get; set; }

        /// <summary>
        /// 宽度
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// 高度
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// 版本;1：基础版本，2：云打印机
        /// </summary>
        public int Version { get; set; }


        /// <summary>
        /// Each item carries its own DeviceId and its own TicketConfig, from which CopiesNumber is
        /// set.
        /// </summary>
        public List<PrintDevicePurposeTacticsDto> PurposeTactics { get; set; }
    }
}
