// Stand-in for the SqlSugar ORM (not served by the registry): its conditional filter on in-memory sequences.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlSugar
{
    public static class CommonExtensions
    {
        /// <summary>
        /// isWhere 为 true 时才筛选
        /// </summary>
        public static IEnumerable<T> WhereIF<T>(this IEnumerable<T> thisValue, bool isWhere, Func<T, bool> predicate) => isWhere ? thisValue.Where(predicate) : thisValue;
    }
}
