/*
 * Reservations: SubmitAsync takes no parameters, and GetListAsync returns ReserveDto entries for a
 * request DTO.
 */
using Services.Dto.Reserve;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    public interface IReserveService
    {
        Task<bool> SubmitAsync();

        Task<List<ReserveDto>> GetListAsync(ReserveRequestDto request);
    }
}
