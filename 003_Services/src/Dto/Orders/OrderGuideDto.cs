using System;

namespace Services.Dto.Orders
{
    /// <summary>
    /// 订单引导员
    /// </summary>
    public class OrderGuideDto
    {
        /// <summary>
        /// 订单引导员
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 引导员Id
        /// </summary>
        public Guid GuideId { get; set; }
    }
}
