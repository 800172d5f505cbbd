/*
 * Saves or updates payment methods and lists them, taking a boolean isCashier flag for the list.
 */
using Services.Dto.PaymentMethod;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    public interface IPaymentMethodService
    {
        Task<bool> SaveOrUpdateAsync(PaymentMethodDto dto);

        Task<List<PaymentMethodDto>> GetListAsync(bool isCashier);
    }
}
