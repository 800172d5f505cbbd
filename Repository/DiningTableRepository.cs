/*
 * Lists dining tables with their open orders attached, optionally filtered, and fetches one table
 * by Id.
 */
using Common.Enums;
using Entitys;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Repository
{
    public class DiningTableRepository : RepositoryBase<DiningTable>
    {
        public DiningTableRepository(ISqlSugarClient db) : base(db)
        {
        }

        /// <summary>
        /// 全部桌台，各带未结账订单
        /// </summary>
        public new Task<List<DiningTable>> GetListAsync()
        {
            // Passes no keyword, the default status (which skips the status filter) and no area or
            // table, so every table comes back.
            return GetListAsync(null, default, null, null);
        }

        /// <summary>
        /// 按关键字（名称、助记码）、状态（0 为全部）、区域、桌台筛选；Orders 为该桌未结账的订单，先开的在前
        /// </summary>
        public async Task<List<DiningTable>> GetListAsync(string keyword, DiningTableStatus status, Guid? diningTableAreaId, Guid? diningTableId)
        {
            var list = await AsQueryable()
                .Includes(x => x.Orders)
                .WhereIF(!string.IsNullOrWhiteSpace(keyword), x => x.MnemonicCode.ToString().Contains(keyword) || x.Name.Contains(keyword))
                .WhereIF(status != default, x => x.Status == status)
                .WhereIF(diningTableAreaId != null, x => x.DiningTableAreaId == diningTableAreaId)
                .WhereIF(diningTableId != null, x => x.Id == diningTableId)
                .ToListAsync();
            // Includes loads every order of each table. This in-memory pass keeps only the
            // Ordering ones and sorts them by CreationTime, oldest first.
            list.ForEach(x => x.Orders = x.Orders.Where(o => o.Status == OrderStatus.Ordering).OrderBy(o => o.CreationTime).ToList());
            return list;
        }

        public Task<DiningTable> GetInfoAsync(Guid id)
        {
            return GetFirstAsync(x => x.Id == id);
        }
    }
}
