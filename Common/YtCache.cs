using System;
using System.Collections.Concurrent;

namespace Common
{
    /// <summary>
    /// 进程内缓存
    /// </summary>
    public static class YtCache<T>
    {
        /// <summary>各菜品剩余可售数量，按菜品 Id</summary>
        public static ConcurrentDictionary<Guid, T> DishesCountCache { get; } = new ConcurrentDictionary<Guid, T>();
    }
}
