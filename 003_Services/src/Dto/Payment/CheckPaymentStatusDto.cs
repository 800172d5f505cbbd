/*
 * Names the order, by order number, whose payment status is checked.
 */
using Common.Enums;

namespace Services.Dto.Payment
{
   public class CheckPaymentStatusDto
    {
        public string OrderNo { get; set; }
    }
}
