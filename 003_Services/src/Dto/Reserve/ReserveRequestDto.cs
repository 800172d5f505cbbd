/*
 * Carries the single reservation date a request is made for.
 */
using Common.Enums;
using System;

namespace Services.Dto.Reserve
{
    public class ReserveRequestDto
    {
        /// <summary>
        /// 预定日期
        /// </summary>
        public DateTime ReserveDate { get; set; }
    }
}
