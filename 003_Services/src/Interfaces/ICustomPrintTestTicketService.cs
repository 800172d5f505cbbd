/*
 * Test-print contract whose single generic SendAsync has the same signature as
 * ICustomPrintService.SendAsync.
 */
using Services.Dto.CustomPrint;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    /// <summary>
    /// 测试打印服务
    /// </summary>
    public interface ICustomPrintTestTicketService
    {
        Task<bool> SendAsync<T>(CustomPrintSendDto dto, List<T> list);

    }
}
