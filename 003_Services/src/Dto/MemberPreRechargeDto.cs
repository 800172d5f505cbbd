/*
 * Recharge figures for one member: amount, given amount and payment method code.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Common.Enums;

namespace Services.Dto
{
    public class MemberPreRechargeDto
    {
        public System.Guid MemberId { get; set; }

        public decimal Amount { get; set; }

        public decimal GiveAmount { get; set; }

        public int PayMethod { get; set; }
    }
}
