using Common.Enums;
using System;

namespace Services.Dto.OrderStash
{
    /// <summary>
    /// Parked cart. CartList is a JSON string, and Time is an unparsed string. Every field may be
    /// null.
    /// </summary>
    public class OrderStashDto
    {
        /// <summary>
        /// OrderId
        /// </summary>
        public Guid? Id { get; set; }

        /// <summary>
        /// 订单暂存金额
        /// </summary>
        public decimal? Price { get; set; }

        /// <summary>
        /// 加菜车清单为JSON格式
        /// </summary>
        public string CartList { get; set; }

        /// <summary>
        /// 暂存时间
        /// </summary>
        public string Time { get; set; }

        /// <summary>
        /// 会员Id
        /// </summary>
        public Guid? MemberId { get; set; }

        /// <summary>
        /// 会员姓名
        /// </summary>
        public string MemberName { get; set; }
    }
}
