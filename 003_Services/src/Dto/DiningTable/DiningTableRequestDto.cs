/*
 * Filters dining tables by status and area; both are nullable, so either can be left unset.
 */
using Common.Enums;
using System;

namespace Services.Dto.DiningTable
{
    public class DiningTableRequestDto
    {
        /// <summary>
        /// 餐台状态
        /// </summary>
        public int? Status { get; set; }

        /// <summary>
        /// 区域Id 
        /// </summary>
        public Guid? DiningTableAreaId { get; set; }
    }
}
