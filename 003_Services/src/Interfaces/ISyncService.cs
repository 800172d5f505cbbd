/*
 * One sync call that takes a user name and password and returns an AccountDto.
 */
using Services.Dto;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    /// <summary>
    /// 同步
    /// </summary>
    public interface ISyncService
    {
        Task<AccountDto> DiningTableSyncAsync(string userName,string password);
    }
}
