// Stand-in for the SqlSugar ORM (not served by the registry): the query chain returned by AsQueryable(), answered from the stored rows.
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace SqlSugar
{
    /// <summary>
    /// 查询：读出整表，先按 Includes 填充导航，再在内存中筛选、排序、分页。
    /// 条件中遇到空值（NullReferenceException、Nullable 无值）的行视为不匹配，如同 SQL 的 NULL
    /// </summary>
    public class ISugarQueryable<T> where T : class, new()
    {
        private readonly SqlSugarClient _client;
        private readonly List<Func<T, bool>> _wheres = new List<Func<T, bool>>();
        private readonly List<PropertyInfo> _includes = new List<PropertyInfo>();
        private readonly List<(Func<T, object> Key, bool Descending)> _orders = new List<(Func<T, object>, bool)>();

        internal ISugarQueryable(SqlSugarClient client)
        {
            _client = client;
        }

        public ISugarQueryable<T> Where(Expression<Func<T, bool>> expression)
        {
            _wheres.Add(((Expression<Func<T, bool>>)new NullSafeStrings().Visit(expression)).Compile());
            return this;
        }

        public ISugarQueryable<T> WhereIF(bool isWhere, Expression<Func<T, bool>> expression) => isWhere ? Where(expression) : this;

        public ISugarQueryable<T> Includes<TNavigation>(Expression<Func<T, TNavigation>> navigation)
        {
            _includes.Add((PropertyInfo)((MemberExpression)navigation.Body).Member);
            return this;
        }

        public ISugarQueryable<T> OrderBy(Expression<Func<T, object>> expression)
        {
            _orders.Add((expression.Compile(), false));
            return this;
        }

        public ISugarQueryable<T> OrderByDescending(Expression<Func<T, object>> expression)
        {
            _orders.Add((expression.Compile(), true));
            return this;
        }

        public Task<List<T>> ToListAsync() => Task.FromResult(_client.Run(Load));

        /// <summary>
        /// 分页，pageIndex 从 1 开始
        /// </summary>
        public Task<List<T>> ToPageListAsync(int pageIndex, int pageSize) => Task.FromResult(_client.Run(Load).Skip(Math.Max(pageIndex - 1, 0) * pageSize).Take(pageSize).ToList());

        public Task<T> FirstAsync() => Task.FromResult(_client.Run(Load).FirstOrDefault());

        public Task<T> FirstAsync(Expression<Func<T, bool>> expression) => Where(expression).FirstAsync();

        /// <summary>
        /// This counts by reading the whole table, filling Includes and filtering in memory.
        /// SqlSugar sends a SQL COUNT instead.
        /// </summary>
        public Task<int> CountAsync() => Task.FromResult(_client.Run(Load).Count);

        internal List<T> Load(SqliteConnection connection)
        {
            var rows = _client.Query(connection, typeof(T)).Cast<T>().ToList();
            foreach (var navigation in _includes)
            {
                _client.Include(connection, typeof(T), rows, navigation);
            }

            IEnumerable<T> result = rows.Where(row => _wheres.All(where => Matches(where, row)));
            IOrderedEnumerable<T> ordered = null;
            foreach (var (key, descending) in _orders)
            {
                ordered = ordered == null
                    ? (descending ? result.OrderByDescending(key) : result.OrderBy(key))
                    : (descending ? ordered.ThenByDescending(key) : ordered.ThenBy(key));
            }

            return (ordered ?? result).ToList();
        }

        /// <summary>
        /// 空字符串列上的方法（如 Contains）为 false 而不抛异常，如同 SQL 的 NULL LIKE 不成立，
        /// 使 "a.Contains(x) || string.IsNullOrWhiteSpace(a)" 对空值成立
        /// </summary>
        private sealed class NullSafeStrings : ExpressionVisitor
        {
            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                var call = (MethodCallExpression)base.VisitMethodCall(node);
                return call.Object?.Type == typeof(string) && call.Type == typeof(bool)
                    ? Expression.AndAlso(Expression.NotEqual(call.Object, Expression.Constant(null, typeof(string))), call)
                    : call;
            }
        }

        private static bool Matches(Func<T, bool> where, T row)
        {
            try
            {
                return where(row);
            }
            catch (Exception e) when (e is NullReferenceException || e is InvalidOperationException)
            {
                return false;
            }
        }
    }
}
