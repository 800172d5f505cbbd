using System.Collections.Generic;

namespace Services.Dto.Orders
{
    /// <summary>
    /// Ticket data for the full settlement print. addPrice holds the rounding-off amount as a
    /// decimal, while times and sizes travel as preformatted strings.
    /// </summary>
    public class PrintTotalOrderDto
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }


        /// <summary>
        /// 打印类型
        /// </summary>
        public bool IsTotal { get; set; }

        /// <summary>
        /// 台号
        /// </summary>
        public string tableName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 宽度
        /// </summary>
        public string Width { get; set; }
        /// <summary>
        /// 高度
        /// </summary>
        public string Height { get; set; }
        /// <summary>
        /// 抹零
        /// </summary>
        public decimal addPrice { get; set; }


        /// <summary>
        /// Payment method text as printed on the ticket.
        /// </summary>
        public string PayMethod { get; set; }


        /// <summary>
        /// list
        /// </summary>
        public List<CartDishesDto> cartList { get; set; }

        /// <summary>
        /// 序列号
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// n人用餐
        /// </summary>
        public int NumberDine { get; set; }

        /// <summary>
        /// Order creation time, already formatted as text for printing.
        /// </summary>
        public string CreationTime { get; set; }

        /// <summary>
        /// 打印时间
        /// </summary>
        public string printTime { get; set; }
    }
}
