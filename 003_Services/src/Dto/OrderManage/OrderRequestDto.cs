using Common.Enums;
using System;

namespace Services.Dto.OrderManage
{
    /// <summary>
    /// Order list filter. Status, KeywordType, Source and DateType are non-nullable enums, so each
    /// defaults to its zero member when omitted. A null UserId leaves the employee unfiltered.
    /// </summary>
    public class OrderRequestDto:BaseRequestDto
    {
        /// <summary>
        /// 订单编号
        /// </summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// 订单状态
        /// </summary>
        public OrderStatus Status { get; set; }
        
        /// <summary>
        /// 订单关键字类型
        /// </summary>
        public OrderKeywordType KeywordType { get; set; }

        /// <summary>
        /// 订单来源类型
        /// </summary>
        public OrderSourceType Source { get; set; }

        /// <summary>
        /// 下单日期筛选
        /// </summary>
        public OrderDateType DateType { get; set; }

        /// <summary>
        /// 员工Id
        /// </summary>
        public Guid? UserId { get; set; }
    }
}
