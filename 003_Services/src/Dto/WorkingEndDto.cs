/*
 * Ends a working shift, carrying only the income amount.
 */
using System.ComponentModel.DataAnnotations;
using Common.Enums;

namespace Services.Dto
{
    public class WorkingEndDto
    {
        public decimal Income { get; set; }
    }
}
