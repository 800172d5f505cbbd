/*
 * Declares one generic SendAsync that takes a CustomPrintSendDto and a list of any element type,
 * and reports the outcome as a bool.
 */
using Services.Dto.CustomPrint;
using Services.Dto.Deposit;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    public interface ICustomPrintDepositService
    {
        /// <summary>
        /// 发送
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<bool> SendAsync<T>(CustomPrintSendDto dto, List<T> list);


    }
}
