/*
 * Stashes orders as OrderStashDto records: save one, take one back by Guid, clear with no
 * argument, and list them.
 */
using Services.Dto.OrderStash;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    public interface IOrderStashService
    {
        Task<bool> SaveAsync(OrderStashDto dto);

        Task<bool> TakeAsync(System.Guid id);

        Task<bool> ClearAsync();

        Task<List<OrderStashDto>> GetListAsync();
    }
}
