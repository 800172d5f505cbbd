/*
 * Carries a single dining table Id and nothing else.
 */
using System;

namespace Services.Dto.DiningTable
{
    public class DiningTableBasicDto
    {
        /// <summary>
        /// 餐桌Id
        /// </summary>
        public Guid DiningTableId { get; set; }
    }
}
