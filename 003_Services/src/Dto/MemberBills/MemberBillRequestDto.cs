/*
 * Adds member bill filters to BaseRequestDto: a date range code, an optional member Id, and a
 * SkipCount.
 */
using System;

namespace Services.Dto.MemberBills
{
    public class MemberBillRequestDto:BaseRequestDto
    {

        /// <summary>
        /// 时间查询：1：查询当天，2：查询昨天：3：查询近30天
        /// </summary>
        public int DateType { get; set; }

        /// <summary>
        /// 会员id
        /// </summary>
        public Guid? MemberId { get; set; }
        public int SkipCount { get; set; }
    }
}
