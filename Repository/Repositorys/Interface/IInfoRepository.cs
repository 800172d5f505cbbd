/*
 * Implemented by DepositRepository with Guid keys and by OrderInfoRepository with order numbers.
 */
using System.Threading.Tasks;

namespace Repositorys.Interface
{
    /// <summary>
    /// 按编号取一条记录及其明细
    /// </summary>
    public interface IInfoRepository<TEntity, TKey>
    {
        Task<TEntity> GetInfoById(TKey id);
    }
}
