using Common.Enums;
using Services.Dto.OrderOperation;

namespace Services.Dto.OrderManage
{
    /// <summary>
    /// Invoice update. InvoiceStatus is a bool here but an int on the order DTOs.
    /// </summary>
    public class OrderInvoiceDto
    {
        /// <summary>
        /// 订单编号
        /// </summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// 发票状态
        /// </summary>
        public bool InvoiceStatus { get; set; }

        /// <summary>
        /// 发票类型（1：餐费发票，2：代收发票）
        /// </summary>
        public int InvoiceType { get; set; }
    }
}
