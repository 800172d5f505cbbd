/*
 * Keeps named values in two places. One is a process-wide dictionary; the other is one AsyncLocal
 * slot per name, holding values tied to the current async flow.
 */
using System.Collections.Concurrent;
using System.Threading;

namespace Common.Helper
{
    /// <summary>
    /// YtSession 与所有 YtSession&lt;T&gt; 共用的存储：按成员名存值，任何 T 写入的值所有 T 都读得到，null 读作 default(T)
    /// </summary>
    public static class SessionStore
    {
        private static readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// One AsyncLocal per name is created on first use and never removed. The slot is shared,
        /// but each async flow sees its own value.
        /// </summary>
        private static readonly ConcurrentDictionary<string, AsyncLocal<object>> _requestValues = new ConcurrentDictionary<string, AsyncLocal<object>>();

        /// <summary>
        /// 读取进程级的值
        /// </summary>
        public static T Get<T>(string name)
        {
            // A stored value of another type reads as default, the same as a missing one.
            return _values.TryGetValue(name, out var value) && value is T result ? result : default;
        }

        /// <summary>
        /// 写入进程级的值，null 即清除
        /// </summary>
        public static void Set(string name, object value)
        {
            if (value == null)
            {
                _values.TryRemove(name, out _);
            }
            else
            {
                _values[name] = value;
            }
        }

        /// <summary>
        /// 读取当前请求（异步调用链）的值
        /// </summary>
        public static T GetLocal<T>(string name)
        {
            return _requestValues.TryGetValue(name, out var local) && local.Value is T result ? result : default;
        }

        /// <summary>
        /// 写入当前请求（异步调用链）的值，只传给此后在本调用链中运行的代码
        /// </summary>
        public static void SetLocal(string name, object value)
        {
            // GetOrAdd makes every caller use the same slot for a name. A value set inside an
            // async method is not seen by that method's caller once it returns.
            _requestValues.GetOrAdd(name, _ => new AsyncLocal<object>()).Value = value;
        }
    }
}
