/*
 * One recharge tier: Amount to pay, GiftAmount given, and a recommended flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Common.Enums;

namespace Services.Dto
{
    public class MemberRechargeRuleDto
    {
        public System.Guid Id { get; set; }

        public decimal Amount { get; set; }

        /// <summary>
        /// Read-only alias; GiveAmount always returns GiftAmount.
        /// </summary>
        public decimal GiveAmount => GiftAmount;

        public decimal GiftAmount { get; set; }

        public bool IsRecommend { get; set; }
    }
}
