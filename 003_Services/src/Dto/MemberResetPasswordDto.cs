/*
 * Password change for a member; Password and OldPassword are public fields, not properties.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Services.Dto
{
    public class MemberResetPasswordDto
    {
        /// <summary>
        /// 会员Id
        /// </summary>
        public Guid Id { get; set; }


        public string Password;

        public string OldPassword;
    }
}
