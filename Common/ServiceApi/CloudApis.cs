/*
 * Thin cloud clients, each a CloudApiBase subclass that picks an HTTP method and an api path and
 * passes its arguments as the payload. Headers, query building and error handling therefore all
 * come from RequestAsync. Several calls check IsLoggedIn first and return a default without
 * sending when the client holds no token. The member and tuangou clients take the action name and
 * the payload and result types from the caller.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Common.ServiceApi.ResponseModel;

namespace Common
{
    /// <summary>
    /// 云端账号与设备激活
    /// </summary>
    public class ActivationApi : CloudApiBase
    {
        /// <summary>
        /// 登录账号及商户信息，未登录时为空
        /// </summary>
        public async Task<T> GetTenantInfoAsync<T>()
        {
            // Without a token this returns default(T), which is null for reference types, and
            // sends nothing.
            return IsLoggedIn ? await RequestAsync<T>(HttpMethod.Get, "account/info", null) : default;
        }

        /// <summary>
        /// 校验设备激活令牌，未登录（云端不可用）时为 false
        /// </summary>
        public async Task<bool> VerificationAsync(string authToken)
        {
            // The && short-circuits, so nothing is sent unless the client is signed in; a failed
            // request still throws.
            return IsLoggedIn && await RequestAsync<bool>(HttpMethod.Post, "licence/verification", new { AuthToken = authToken });
        }

        /// <summary>
        /// 以激活码激活本设备，返回激活令牌
        /// </summary>
        public Task<string> ActivationAsync(Guid code)
        {
            // There is no login check here, so without a token the request goes out with the
            // TenantId header instead.
            return RequestAsync<string>(HttpMethod.Post, "licence/activation", new { Code = code });
        }
    }

    /// <summary>
    /// 云端用户
    /// </summary>
    public class UserApi : CloudApiBase
    {
        /// <summary>
        /// 当前用户资料
        /// </summary>
        public Task<UserPropertyResponseModel> GetMyPropertyAsync()
        {
            return RequestAsync<UserPropertyResponseModel>(HttpMethod.Get, "user/property", null);
        }

        /// <summary>
        /// 用户配置（JSON 文本）
        /// </summary>
        public Task<string> GetUserConfigurationAsync()
        {
            return RequestAsync<string>(HttpMethod.Get, "user/configuration", null);
        }

        /// <summary>
        /// 角色菜单（JSON 文本）
        /// </summary>
        public Task<string> GetUserRoleMenusAsync()
        {
            return RequestAsync<string>(HttpMethod.Get, "user/rolemenus", null);
        }
    }

    /// <summary>
    /// 云端商户
    /// </summary>
    public class TenantApi : CloudApiBase
    {
        public Task<TenantInfoResponseModel> GetInfoAsync(Guid tenantId)
        {
            // This is a GET, so the id is sent as ?TenantId=<guid> rather than in a body.
            return RequestAsync<TenantInfoResponseModel>(HttpMethod.Get, "tenant/info", new { TenantId = tenantId });
        }

        /// <summary>
        /// 上报本地服务 IP
        /// </summary>
        public Task<bool> UpdateServiceIpAsync(Guid tenantId, string ipAddress)
        {
            return RequestAsync<bool>(HttpMethod.Post, "tenant/serviceip", new { TenantId = tenantId, ServiceIp = ipAddress });
        }

        /// <summary>
        /// 设置自助设备编码
        /// </summary>
        public Task<bool> UpdateDeviceCodeAsync(Guid tenantId, string deviceCode)
        {
            return RequestAsync<bool>(HttpMethod.Post, "tenant/devicecode", new { TenantId = tenantId, DeviceCode = deviceCode });
        }
    }

    /// <summary>
    /// 云端数据同步：拉取后云端经 MQTT（主题 lsp{TenantId}）逐条推送基础资料
    /// </summary>
    public class SyncServiceApi : CloudApiBase
    {
        /// <summary>
        /// 拉取 version 之后的数据（0 为全部）；未登录（云端不可用）时不拉取
        /// </summary>
        public async Task PullAsync(int version)
        {
            if (IsLoggedIn)
            {
                // Only the request matters here; the int reply is not used.
                await RequestAsync<int>(HttpMethod.Post, "sync/pull", new { Version = version });
            }
        }
    }

    /// <summary>
    /// 云端会员服务（按当前商户）
    /// </summary>
    public class MemberServiceApi : CloudApiBase
    {
        public Task<TResult> SendAsync<TResult, TParam>(string action, TParam body)
        {
            // The action is appended as it is, so "query" posts to api/member/query; the body is
            // serialized as JSON.
            return RequestAsync<TResult>(HttpMethod.Post, "member/" + action, body);
        }

        public Task<TResult> GetAsync<TResult, TParam>(string action, TParam query)
        {
            // The query object's non-null properties become the query string.
            return RequestAsync<TResult>(HttpMethod.Get, "member/" + action, query);
        }
    }

    /// <summary>
    /// 云端团购券服务（按当前商户，金额单位为分）
    /// </summary>
    public class TuanGouServiceApi : CloudApiBase
    {
        public Task<TResult> SendAsync<TResult, TParam>(string action, TParam body)
        {
            // The action is appended as it is after "tuangou/", and the body is serialized as
            // JSON.
            return RequestAsync<TResult>(HttpMethod.Post, "tuangou/" + action, body);
        }

        public Task<TResult> GetAsync<TResult, TParam>(string action, TParam query)
        {
            // The query object's non-null properties become the query string.
            return RequestAsync<TResult>(HttpMethod.Get, "tuangou/" + action, query);
        }
    }
}
