/*
 * Input for creating a member: phone, names, sex code, birthday, remark, card number, level and a
 * Paasword value.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Services.Dto
{
    public class MemberCreateDto
    {
        public Guid Id { get; set; }

        /// <summary>
        /// 手机号码
        /// </summary>
        public string Phone { get; set; }

        public string RealName { get; set; }

        public string Paasword { get; set; }

        /// <summary>
        /// 1男生；2女生
        /// </summary>
        public int Sex { get; set; }

        /// <summary>
        /// Birthday is plain text; nothing here checks its format.
        /// </summary>
        public string Birthday { get; set; }

        public string Remark { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string MemberNo { get; set; }

        public int Level { get; set; }
    }
}
