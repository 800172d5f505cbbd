/*
 * Lookup key for print tactics: a ticket type plus an optional table.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Common.Enums;
using Newtonsoft.Json;

namespace Services.Dto
{
    public class PrintDevicePurposeTacticsMatchingDto
    {
        public TicketType TicketType { get; set; }

        public Guid? TableId { get; set; }
    }
}
