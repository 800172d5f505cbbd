using System;

namespace Services.Dto.Orders
{
    /// <summary>
    /// 提交订单
    /// </summary>
    public class SubmitOrderDto
    {
        /// <summary>
        /// 订单Id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// 餐台Id
        /// </summary>
        public Guid DiningTableId { get; set; }

        /// <summary>
        /// 会员Id
        /// </summary>
        public Guid? MemberId { get; set; }
        /// <summary>
        /// 会员
        /// </summary>
        public string MemberName { get; set; }

        /// <summary>
        /// 引导员Id
        /// </summary>
        public Guid? GuideId { get; set; }

        /// <summary>
        /// 就餐人数
        /// </summary>
        public int ActualNumberDiners { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
    }
}
