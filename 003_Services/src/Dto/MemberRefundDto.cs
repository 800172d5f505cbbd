/*
 * Refund request that carries only the member id.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Services.Dto
{
    public class MemberRefundDto
    {
        /// <summary>
        /// 会员Id
        /// </summary>
        public Guid MemberId { get; set; }
    }
}
