/*
 * Loads one deposit by Id together with its Dishes list, which is the single lookup that
 * IInfoRepository requires.
 */
using Entitys;
using Repositorys.Interface;
using SqlSugar;
using System;
using System.Threading.Tasks;

namespace Repository
{
    public class DepositRepository : RepositoryBase<Deposit>, IInfoRepository<Deposit, Guid>
    {
        public DepositRepository(ISqlSugarClient db) : base(db)
        {
        }

        /// <summary>
        /// 寄存单及其菜品，无则 null
        /// </summary>
        public Task<Deposit> GetInfoById(Guid id)
        {
            return AsQueryable().Includes(x => x.Dishes).FirstAsync(x => x.Id == id);
        }
    }
}
