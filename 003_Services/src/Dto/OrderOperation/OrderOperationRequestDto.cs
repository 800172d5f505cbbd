/*
 * Extends BaseRequestDto with an optional operator Id and a type filter held as a string rather
 * than the OrderOperationType enum.
 */
using Common.Enums;
using System;

namespace Services.Dto.OrderOperation
{
    public class OrderOperationRequestDto:BaseRequestDto
    {
        /// <summary>
        ///操作员
        /// </summary>
        public Guid? CreatorId { get; set; }

        /// <summary>
        /// 流程流水类型多选（下单、加菜、消单、提交订单、订单改单、整单退菜、单品退菜、订单结账、订单抹零、整单打折、单品打折、服务费调整、订单打印）
        /// </summary>
        public string Type { get; set; }

    }
}
