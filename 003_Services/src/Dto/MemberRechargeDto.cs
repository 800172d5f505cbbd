/*
 * Recharge for one member with two separate bonus amounts, GiveAmount and GiftAmount, next to the
 * paid Amount and payment method.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Common.Enums;
using Entitys;

namespace Services.Dto
{
    public class MemberRechargeDto
    {
        public Guid MemberId { get; set; }

        public decimal Amount { get; set; }

        /// <summary>
        /// 现金赠送
        /// </summary>
        public decimal GiveAmount { get; set; }

        /// <summary>
        /// 充值赠送
        /// </summary>
        public decimal GiftAmount { get; set; }

        public int PayMethod { get; set; }
    }
}
