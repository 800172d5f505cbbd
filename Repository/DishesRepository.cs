/*
 * Reads dishes, either all of them or those matching a keyword and a classify Id.
 */
using Entitys;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Repository
{
    public class DishesRepository : RepositoryBase<Dishes>
    {
        public DishesRepository(ISqlSugarClient db) : base(db)
        {
        }

        /// <summary>
        /// 所有状态（启售、停售）的菜品
        /// </summary>
        public Task<List<Dishes>> GetAllStatusDishesListAsync()
        {
            return GetListAsync();
        }

        /// <summary>
        /// 按关键字（助记码、名称、拼音码）和分类筛选，空值不筛选
        /// </summary>
        public Task<List<Dishes>> GetListAsync(string keyword, Guid? classifyId)
        {
            // The keyword is matched as a substring of the mnemonic code's text, the name or
            // MemoryPyCode, so "12" finds mnemonic code 1203.
            return AsQueryable()
                .WhereIF(!string.IsNullOrWhiteSpace(keyword), x => x.MnemonicCode.ToString().Contains(keyword) || x.Name.Contains(keyword) || x.MemoryPyCode.Contains(keyword))
                .WhereIF(classifyId != null, x => x.DishesClassifyId == classifyId)
                .ToListAsync();
        }
    }
}
