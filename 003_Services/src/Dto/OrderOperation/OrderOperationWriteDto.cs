using Common.Enums;
using System;

namespace Services.Dto.OrderOperation
{
    /// <summary>
    /// Input for writing one operation log entry, with no amount fields. The operator is not in
    /// this payload.
    /// </summary>
    public class OrderOperationWriteDto
    {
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
        /// 订单编号
        /// </summary>
        public string OrderNo { get; set; }
    }
}
