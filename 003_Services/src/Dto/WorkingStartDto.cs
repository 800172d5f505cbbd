/*
 * Shift start input plus a shift summary. WorkingDto keeps PettyCash as an int, so it holds whole
 * amounts only, while WorkingStartDto takes a decimal.
 */
using System.ComponentModel.DataAnnotations;
using Common.Enums;

namespace Services.Dto
{
    public class WorkingStartDto
    {
        public int WorkingShift { get; set; }

        public decimal PettyCash { get; set; }

        public string Remark { get; set; }
    }

    public class WorkingDto
    {
        public int Id { get; set; }

        /// <summary>
        /// 班次
        /// </summary>
        public int WorkingShift { get; set; }

        /// <summary>
        /// 备用金额
        /// </summary>
        public int PettyCash { get; set; }
    }
}
