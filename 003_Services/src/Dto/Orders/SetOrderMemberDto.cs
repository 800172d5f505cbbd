using System;

namespace Services.Dto.Orders
{
    /// <summary>
    /// 设置订单绑定会员
    /// </summary>
    public class SetOrderMemberDto
    {
        /// <summary>
        /// 会员Id
        /// </summary>
        public Guid? MemberId { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string MemberName { get; set; }
        /// <summary>
        /// Order the member is bound to; a null MemberId carries no member.
        /// </summary>
        public string OrderNo { get; set; }
    }
}
