using System.Collections.Generic;

namespace Services.Dto.Orders
{
    /// <summary>
    /// Ticket data for printing an order at the front counter. Width and Height are strings and are
    /// passed on unparsed. IsTotal picks the print type; cartList may be null, so guard before
    /// iterating.
    /// </summary>
    public class PrintForegroundOrderDto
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
        /// 点菜列表
        /// </summary>
        public List<CartDishesDto> cartList { get; set; }
    }
}
