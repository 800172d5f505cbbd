/*
 * Pairs an order, named by its order number, with the Id of another dining table to act on.
 */
using Common.Enums;
using System;

namespace Services.Dto.DiningTable
{
    public class DiningTableMergeAndJointDto
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// 另一张餐台Id
        /// </summary>
        public Guid ToDiningTableId { get; set; }
    }
}
