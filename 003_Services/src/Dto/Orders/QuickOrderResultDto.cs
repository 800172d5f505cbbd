/*
 * Result of a quick order: the table used, plus the order, serial and custom numbers.
 */
using System;

namespace Services.Dto.Orders
{
    public class QuickOrderResultDto
    {
        public Guid DiningTableId { get; set; }
        public string OrderNo { get; set; }
        public string SerialNumber { get; set; }
        public string CustomNo { get; set; }
    }
}
