/*
 * Returns one statistics block alongside a list of order entries; both start null until assigned.
 */
using Common.Enums;
using System.Collections.Generic;

namespace Services.Dto.OrderManage
{
    public class OrderManageDto
    {
        /// <summary>
        /// 统计
        /// </summary>
        public OrderDataStatisticsDto DataStatistics { get; set; }

        /// <summary>
        /// 订单
        /// </summary>
        public List<OrderManageInfoDto> OrderList { get; set; }
    }
}
