/*
 * Print task contract: add tasks, accept status notifications, list tasks as simple DTOs for a
 * request, and resend a task.
 */
using Entitys;
using Services.Dto;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    public interface IPrintTaskService
    {
        Task<bool> AddAsync(PrintTaskDto input);

        Task<bool> StatusNotificationAsync(PrintStatusNotificationDto input);

        Task<List<PrintTaskSimpleDto>> GetListAsync(PrintTaskRequestDto request);

        Task<bool> ReSendPrintTaskAsync(ReSendPrintTaskDto input);
    }
}
