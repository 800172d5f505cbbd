/*
 * Holds totals over a set of orders: how many there are, plus the summed receivable and actually
 * received amounts, kept as decimal.
 */
using Common.Enums;
using Services.Dto.OrderOperation;
using Services.Dto.Orders;

namespace Services.Dto.OrderManage
{
    public class OrderDataStatisticsDto
    {
        /// <summary>
        /// 总订单数
        /// </summary>
        public int TotalOrderCount { get; set; }
        /// <summary>
        /// 总应收
        /// </summary>
        public decimal TotalNeedPaidAmount { get; set; }
        /// <summary>
        /// 总实收
        /// </summary>
        public decimal TotalPaidAmount { get; set; }


    }
}
