/*
 * Full print job: target device and names, serial number, content and detail text, order number,
 * and ticket type as an int.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Common.Enums;

namespace Services.Dto
{
    public class PrintTaskDto
    {
        public System.Guid Id { get; set; }

        public System.Guid DeviceId { get; set; }

        public string DisplayName { get; set; }

        public string Name { get; set; }

        public string SerialNumber { get; set; }

        public string Content { get; set; }

        public string Details { get; set; }

        public string OrderNo { get; set; }

        public int TicketType { get; set; }
    }
}
