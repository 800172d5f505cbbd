/*
 * Money operation on one member carrying the member's password, an amount and a free-text remark.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Services.Dto
{
    public class MemberTransactionDto
    {
        /// <summary>
        /// 会员Id
        /// </summary>
        public Guid MemberId { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// 退还金额
        /// </summary>
        public decimal Amount { get; set; }

        public string Remark { get; set; }
    }
}
