/*
 * Refund of an amount to a member, tied to the order number it came from.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Common.Enums;
using Entitys;

namespace Services.Dto
{
    public class MemberOrderRefundDto
    {
        public System.Guid MemberId { get; set; }

        public decimal Amount { get; set; }

        public string OrderNo { get; set; }
    }
}
