using Common.Enums;
using Db;
using Services.Dto.CustomPrint;
using Services.Dto.Dishes;
using Services.Dto.Orders;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    /// <summary>
    /// 自定义小票打印
    /// </summary>
    public interface ICustomPrintService
    {
        /// <summary>
        /// 发送打印
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        Task<bool> SendAsync<T>(CustomPrintSendDto dto, List<T> list);

    }
}
