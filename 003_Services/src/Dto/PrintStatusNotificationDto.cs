/*
 * Status flag and reason text for one print item, given by Id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Common.Enums;

namespace Services.Dto
{
    public class PrintStatusNotificationDto
    {
        public System.Guid Id { get; set; }

        public bool Status { get; set; }
        
        public string Reason { get; set; }
    }
}
