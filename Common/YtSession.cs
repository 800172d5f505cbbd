/*
 * Holds the current tenant and user as named entries in SessionStore. The properties are generic,
 * so each caller chooses the value type. Tenant, account, name and working status go through
 * Get/Set, while token, device type and current user go through GetLocal/SetLocal. CurrentUser
 * falls back to the AccountSession held in MemoryCache.Default under the request token. The
 * non-generic YtSession reads the tenant and account Id through YtSession<Guid>.
 */
using System;
using System.Runtime.Caching;
using Common.Helper;

namespace Common
{
    /// <summary>
    /// 当前会话（登录租户与用户）；各 T 共用同一份存储
    /// </summary>
    public static class YtSession<T>
    {
        /// <summary>租户 Id</summary>
        public static T TenantId { get => SessionStore.Get<T>(nameof(TenantId)); set => SessionStore.Set(nameof(TenantId), value); }

        /// <summary>当前账号 Id</summary>
        public static T Id { get => SessionStore.Get<T>(nameof(Id)); set => SessionStore.Set(nameof(Id), value); }

        /// <summary>当前用户姓名</summary>
        public static T Name { get => SessionStore.Get<T>(nameof(Name)); set => SessionStore.Set(nameof(Name), value); }

        /// <summary>门店名称</summary>
        public static T TenantName { get => SessionStore.Get<T>(nameof(TenantName)); set => SessionStore.Set(nameof(TenantName), value); }

        /// <summary>是否已上班</summary>
        public static T WorkingStatus { get => SessionStore.Get<T>(nameof(WorkingStatus)); set => SessionStore.Set(nameof(WorkingStatus), value); }

        /// <summary>本次请求的登录令牌（每个请求由 Web 层设置）</summary>
        public static T Token { get => SessionStore.GetLocal<T>(nameof(Token)); set => SessionStore.SetLocal(nameof(Token), value); }

        /// <summary>本次请求的设备类型：0 POS，DeviceType.Client 客户端（每个请求由 Web 层设置）</summary>
        public static T DeviceType { get => SessionStore.GetLocal<T>(nameof(DeviceType)); set => SessionStore.SetLocal(nameof(DeviceType), value); }

        /// <summary>
        /// 本次请求的用户：设置过则取所设值，否则取登录时按令牌缓存的 AccountSession
        /// </summary>
        public static T CurrentUser
        {
            get
            {
                // Read as a string whatever T is, so the token must have been stored as a string
                // for the cache fallback to work.
                var token = SessionStore.GetLocal<string>(nameof(Token));
                // An explicitly set value wins. The cache is tried only with a non-null token,
                // because MemoryCache rejects a null key.
                var user = SessionStore.GetLocal<object>(nameof(CurrentUser)) ?? (token == null ? null : MemoryCache.Default[token] as AccountSession);
                // A value of another type gives default: YtSession<string>.CurrentUser returns
                // null when an AccountSession is stored.
                return user is T result ? result : default;
            }
            set => SessionStore.SetLocal(nameof(CurrentUser), value);
        }
    }

    /// <summary>
    /// 当前会话（与 YtSession&lt;Guid&gt; 同值）
    /// </summary>
    public static class YtSession
    {
        /// <summary>租户 Id</summary>
        public static Guid TenantId => YtSession<Guid>.TenantId;

        /// <summary>当前账号 Id</summary>
        public static Guid Id => YtSession<Guid>.Id;
    }
}
