/*
 * Transfer between two members: MemberId gives out, ToMemberId receives.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Services.Dto
{
    public class MemberTransferDto
    {
        /// <summary>
        /// 转出会员
        /// </summary>
        public Guid MemberId { get; set; }

        /// <summary>
        /// 转入会员Id
        /// </summary>
        public Guid ToMemberId { get; set; }
    }
}
