// Stand-in for the SqlSugar ORM (not served by the registry): the repository base class and its paging model.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace SqlSugar
{
    /// <summary>
    /// 分页参数，PageIndex 从 1 开始
    /// </summary>
    public class PageModel
    {
        public int PageIndex { get; set; }

        public int PageSize { get; set; }
    }

    /// <summary>
    /// 仓储基类。返回 bool 的写操作表示影响行数大于 0；查不到时返回 null
    /// </summary>
    public class SimpleClient<T> where T : class, new()
    {
        public SimpleClient(ISqlSugarClient context)
        {
            Context = context;
        }

        public ISqlSugarClient Context { get; }

        private SqlSugarClient Client => (SqlSugarClient)Context;

        public ISqlSugarClient AsSugarClient() => Context;

        public ISugarQueryable<T> AsQueryable() => new ISugarQueryable<T>(Client);

        public List<T> GetList(Expression<Func<T, bool>> whereExpression) => Client.Run(AsQueryable().Where(whereExpression).Load);

        public Task<List<T>> GetListAsync() => AsQueryable().ToListAsync();

        public Task<List<T>> GetListAsync(Expression<Func<T, bool>> whereExpression) => AsQueryable().Where(whereExpression).ToListAsync();

        public Task<List<T>> GetPageListAsync(Expression<Func<T, bool>> whereExpression, PageModel page) => AsQueryable().Where(whereExpression).ToPageListAsync(page.PageIndex, page.PageSize);

        public Task<T> GetFirstAsync(Expression<Func<T, bool>> whereExpression) => AsQueryable().FirstAsync(whereExpression);

        /// <summary>
        /// 唯一一行；无则 null，多于一行时抛出异常
        /// </summary>
        public async Task<T> GetSingleAsync(Expression<Func<T, bool>> whereExpression) => (await GetListAsync(whereExpression)).SingleOrDefault();

        public Task<T> GetByIdAsync(object id) => Task.FromResult((T)Client.Run(c => Client.FindById(c, typeof(T), id)));

        public Task<int> CountAsync(Expression<Func<T, bool>> whereExpression) => AsQueryable().Where(whereExpression).CountAsync();

        public async Task<bool> IsAnyAsync(Expression<Func<T, bool>> whereExpression) => await CountAsync(whereExpression) > 0;

        public Task<bool> InsertAsync(T insertObj) => InsertRangeAsync(new List<T> { insertObj });

        public virtual Task<bool> InsertRangeAsync(List<T> insertObjs) => Write(insertObjs, Client.Insert);

        public async Task<T> InsertReturnEntityAsync(T insertObj)
        {
            await InsertAsync(insertObj);
            return insertObj;
        }

        public Task<bool> UpdateAsync(T updateObj) => UpdateRangeAsync(new List<T> { updateObj });

        public Task<bool> UpdateRangeAsync(List<T> updateObjs) => Write(updateObjs, (c, x) => Client.Update(c, x));

        /// <summary>
        /// 只更新符合条件的行中 columns（x => new T { 列 = 值 }）给出的列，值可由该行算出；读与写在同一事务中
        /// </summary>
        public Task<bool> UpdateAsync(Expression<Func<T, T>> columns, Expression<Func<T, bool>> whereExpression)
        {
            // Matched rows are written back by primary key, so an entity without one throws here;
            // SqlSugar updates by the condition alone.
            var set = ((MemberInitExpression)columns.Body).Bindings.Select(b => EntityInfo.Get(typeof(T)).Columns[b.Member.Name]).ToList();
            var values = columns.Compile();
            return Task.FromResult(Client.Run(c => AsQueryable().Where(whereExpression).Load(c).Sum(x =>
            {
                var updated = values(x);
                set.ForEach(p => p.SetValue(x, p.GetValue(updated)));
                return Client.Update(c, x, set);
            })) > 0);
        }

        /// <summary>
        /// 主键已存在则更新，否则插入
        /// </summary>
        public virtual Task<bool> InsertOrUpdateAsync(T data) => Write(new[] { data }, (c, x) =>
            Client.FindById(c, typeof(T), EntityInfo.Get(typeof(T)).Key.GetValue(x)) == null ? Client.Insert(c, x) : Client.Update(c, x));

        public Task<bool> DeleteByIdAsync(object id) => DeleteByIdsAsync(new[] { id });

        public Task<bool> DeleteByIdsAsync(object[] ids) => Write(ids, (c, id) => Client.DeleteById(c, typeof(T), id));

        /// <summary>
        /// Each matched row is likewise deleted by primary key, so a keyless entity throws;
        /// SqlSugar deletes by the condition itself.
        /// </summary>
        public Task<bool> DeleteAsync(Expression<Func<T, bool>> whereExpression) => Task.FromResult(Client.Run(c =>
            AsQueryable().Where(whereExpression).Load(c).Sum(x => Client.DeleteById(c, typeof(T), EntityInfo.Get(typeof(T)).Key.GetValue(x)))) > 0);

        /// <summary>
        /// Every Async method here does its work synchronously on the calling thread and returns a
        /// finished task, unlike SqlSugar's, which await the database.
        /// </summary>
        private Task<bool> Write<TItem>(IEnumerable<TItem> items, Func<SqliteConnection, TItem, int> write) => Task.FromResult(Client.Run(c => items.Sum(x => write(c, x))) > 0);
    }
}
