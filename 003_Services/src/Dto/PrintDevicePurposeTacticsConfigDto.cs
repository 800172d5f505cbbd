/*
 * One entry in a tactic's TicketConfig JSON: copies to print for one ticket type number.
 */
using System.ComponentModel.DataAnnotations;
using Common.Enums;
using Entitys;

namespace Services.Dto
{
    public class PrintDevicePurposeTacticsConfigDto
    {
        public int TicketType { get; set; }
        
        public int CopiesNumber { get; set; }
    }
}
