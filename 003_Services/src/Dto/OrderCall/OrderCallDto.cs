using System;

namespace Services.Dto.OrderCall
{
    /// <summary>
    /// 叫餐
    /// </summary>
    public class OrderCallDto
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// 序列号
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// 叫餐状态：0-未叫餐，1-已叫餐
        /// </summary>
        public int CallStatus { get; set; }

        /// <summary>
        /// 订单类型：0-堂食，1-外卖，2-退菜
        /// </summary>
        public int OrderType { get; set; }

        /// <summary>
        /// 支付时间
        /// </summary>
        public DateTime? PaidDate { get; set; }
    }
}
