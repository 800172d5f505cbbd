/*
 * Looks up one print purpose setting together with its printer.
 */
using Entitys;
using SqlSugar;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Repository
{
    public class PrintDevicePurposeTacticsRepository : RepositoryBase<PrintDevicePurposeTactics>
    {
        public PrintDevicePurposeTacticsRepository(ISqlSugarClient db) : base(db)
        {
        }

        /// <summary>
        /// 唯一匹配的打印用途及其打印机，无则 null
        /// </summary>
        public new async Task<PrintDevicePurposeTactics> GetSingleAsync(Expression<Func<PrintDevicePurposeTactics, bool>> whereExpression)
        {
            // All matches are loaded first. SingleOrDefault then gives null for none and throws
            // InvalidOperationException when two or more rows match.
            return (await AsQueryable().Includes(x => x.PrintDevice).Where(whereExpression).ToListAsync()).SingleOrDefault();
        }
    }
}
