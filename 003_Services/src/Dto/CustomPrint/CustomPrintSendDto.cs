using Common.Enums;
using System;

namespace Services.Dto.CustomPrint
{
    /// <summary>
    /// Print request. OldId refers to the earlier print when this is a reprint.
    /// </summary>
    public class CustomPrintSendDto
    {
        /// <summary>
        /// 模板分类
        /// </summary>
        public TicketType TicketType { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }
        /// <summary>
        /// Id
        /// </summary>
        public Guid? Id { get; set; }
        /// <summary>
        /// 补打id
        /// </summary>
        public Guid? OldId { get; set; }
    }
}
