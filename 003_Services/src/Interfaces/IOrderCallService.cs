/*
 * Contract for order calls: list calls by integer status, set an order number's status, and search
 * calls by keyword.
 */
using Services.Dto.OrderCall;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    public interface IOrderCallService
    {
        Task<List<OrderCallDto>> GetListAsync(int status);

        Task<bool> SetStatusAsync(string orderNo,int status);

        Task<bool> SearchCallAsync(string keyword);
    }
}
