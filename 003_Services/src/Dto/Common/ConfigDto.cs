/*
 * Shapes a config payload: ConfigDto holds Order, Diningtable and Member sections whose properties
 * are arrays of options; nothing here fills them, so each section starts null.
 */
using Common;
using Common.Enums;
using System.Collections.Generic;

namespace Services.Dto.Common
{
    public class ConfigDto
    {
        /// <summary>
        /// 订单
        /// </summary>
        public Order Order { get; set; }

        /// <summary>
        /// 餐厅
        /// </summary>
        public Diningtable DiningTable { get; set; }

        /// <summary>
        /// 会员
        /// </summary>
        public Member Member { get; set; }
    }

    public class Order
    {
        /// <summary>
        /// An array of lists, unlike the object arrays beside it: each element is itself a list of
        /// EnumDictModel entries.
        /// </summary>
        public List<EnumDictModel>[] OrderStatus { get; set; }

        public List<EnumDictModel>[] OrderType { get; set; }

        public object[] OrderDateType { get; set; }

        public object[] OrderSourceType { get; set; }

        public object[]  OrderOperationType { get; set; }
    }

    public class Diningtable
    {
        public object[] DiningTableStatus { get; set; }
    }

    public class Member
    {
        public object[] MemberBillType { get; set; }

        public object[] MemberBillDateType { get; set; }
    }

}
