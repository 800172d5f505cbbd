/*
 * Records and lists order operations; a write can take a full DTO or just the order number, an
 * OrderOperationType and content text.
 */
using Common.Enums;
using Services.Dto.OrderOperation;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    public interface IOrderOperationService
    {
        Task<bool> WriteAsync(OrderOperationWriteDto dto);

        Task<bool> WriteAsync(string orderNo, OrderOperationType type, string content);

        Task<List<OrderOperationDto>> GetListAsync(OrderOperationRequestDto request);
    }
}
