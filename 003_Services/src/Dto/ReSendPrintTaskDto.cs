/*
 * Id of the print task to send again.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Common.Enums;

namespace Services.Dto
{
    public class ReSendPrintTaskDto
    {
        public System.Guid Id { get; set; }
    }
}
