/*
 * Result of a member payment: method as an int, amount paid, and the transaction and bill numbers.
 */
using System.ComponentModel.DataAnnotations;
using Common.Enums;
using Entitys;

namespace Services.Dto
{
    public class MemberPaySuccessDto
    {
        /// <summary>
        /// 支付方式
        /// </summary>
        public int PayMethod { get; set; }

        /// <summary>
        /// 支付金额
        /// </summary>
        public decimal PaidAmount { get; set; }

        public string TransactionNo { get; set; }

        public string BillNo { get; set; }
    }
}
