using Common.Enums;
using System;

namespace Services.Dto.OrderOperation
{
    /// <summary>
    /// Order operation log row for display. OrderAmount, Income and DiscountAmount are strings
    /// rather than decimals, so they must be parsed before any sum.
    /// </summary>
    public class OrderOperationDto
    {
        /// <summary>
        /// 订单编号
        /// </summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// 流程流水类型（下单、加菜、消单、提交订单、订单改单、整单退菜、单品退菜、订单结账、订单抹零、整单打折、单品打折、服务费调整、订单打印）
        /// </summary>
        public OrderOperationType Type { get; set; }

        /// <summary>
        /// 文字备注
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 操作设备
        /// </summary>
        public string Device { get; set; }

        /// <summary>
        /// 操作来源(POS,URL二维码)
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// 订单金额
        /// </summary>
        public string OrderAmount { get; set; }

        /// <summary>
        /// 入账金额
        /// </summary>
        public string Income { get; set; }
       
        /// <summary>
        /// 优惠金额
        /// </summary>
        public string DiscountAmount { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        public string CreateBy { get; set; }

    }
}
