/*
 * Common paging, keyword and date-range fields for list requests; paging starts at page 1 with 10
 * rows unless the caller sets other values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Common.Enums;

namespace Services.Dto
{
    public class BaseRequestDto
    {
        /// <summary>
        /// 当前页
        /// </summary>
        public int PageIndex { get; set; } = 1;

        public int PageSize { get; set; } = 10;

        /// <summary>
        /// 搜索关键字
        /// </summary>
        public string Keyword { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }
    }
}
