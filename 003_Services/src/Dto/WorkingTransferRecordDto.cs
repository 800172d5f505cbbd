/*
 * Petty cash change input and one shift hand-over record. EndDate is nullable, as in the working
 * records AccountService treats as open when EndDate is null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Services.Dto
{
    public class ModifyPettyCashDto
    {
        public decimal PettyCash { get; set; }
    }

    public class WorkingTransferRecordDto
    {
        public Guid Id { get; set; }

        public string WorkingShift { get; set; }

        public string CreateBy { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public decimal Income { get; set; }

        public string WorkingShiftNo { get; set; }
    }
}
