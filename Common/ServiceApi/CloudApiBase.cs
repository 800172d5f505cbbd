/*
 * Sends JSON requests to api/{path} under Config.CloudBaseAddress through one shared HttpClient.
 * The sign-in methods go through SignInAsync, which stores the returned token on the instance.
 * Every later RequestAsync sends that token as a Bearer header, or a TenantId header from
 * YtSession<Guid> when no token is held. An SMS login also files its token in a static map keyed
 * by tenant and user name, so LoginAsync can hand it to another client later without a new code.
 * Subclasses only choose a method, a path and a payload.
 */
using Common.ServiceApi.ResponseModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Common
{
    /// <summary>
    /// 云端接口客户端基类：JSON over HTTP 到 Config.CloudBaseAddress。
    /// 登录后令牌保存在实例上；未登录时以当前商户 Id（YtSession）请求。
    /// 失败的请求抛出 CustomException（云端返回的 message）。
    /// </summary>
    public abstract class CloudApiBase
    {
        /// <summary>
        /// Static, so every instance and subclass shares one connection pool; a call that runs past
        /// 15 seconds is cancelled and surfaces as an exception.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        /// <summary>
        /// Belongs to this instance, and null means signed out. Only the login methods set it, and
        /// RequestAsync reads it to choose the auth header.
        /// </summary>
        private string _token;

        /// <summary>验证码登录所得令牌，按商户号与账号（验证码登录的会话没有密码）</summary>
        private static readonly ConcurrentDictionary<(string, string), string> _smsTokens = new ConcurrentDictionary<(string, string), string>();

        /// <summary>是否已登录云端</summary>
        protected bool IsLoggedIn => _token != null;

        /// <summary>
        /// 登录（v2）：Code 0 成功，-2 账号或密码错误，-1 云端不可用（不抛异常）
        /// </summary>
        public Task<LoginResponseModel> LoginV2Async(string tenant, string userName, string password)
        {
            return SignInAsync("account/login", new { Tenant = tenant, UserName = userName, Password = password });
        }

        /// <summary>
        /// 手机号验证码登录：Code 0 成功，-2 手机号或验证码错误，-1 云端不可用（不抛异常）
        /// </summary>
        public async Task<LoginResponseModel> SmsLoginAsync(string phone, string code)
        {
            var result = await SignInAsync("account/smslogin", new { Phone = phone, Code = code });
            if (result.Code == 0)
            {
                // Runs after SignInAsync has stored the new token, so this request is already
                // authenticated and returns the account the code belongs to.
                var account = await RequestAsync<AccountSession>(HttpMethod.Get, "account/info", null);
                // Keyed by the cloud's tenant and user name rather than the phone, which matches
                // what LoginAsync looks up; a later SMS login for the same account overwrites the
                // entry.
                _smsTokens[(account.Tenant, account.UserName)] = _token;
            }
            return result;
        }

        /// <summary>
        /// 沿用另一客户端的登录（验证码只能用一次）
        /// </summary>
        public Task LoginAsync(CloudApiBase signedIn)
        {
            // Only the token string is shared; a later login on either client changes just that
            // client's copy.
            _token = signedIn._token;
            return Task.CompletedTask;
        }

        /// <summary>
        /// 登录；无密码时是当前会话账号的验证码登录，沿用其令牌
        /// </summary>
        public Task<LoginResponseModel> LoginAsync(string tenant, string userName, string password)
        {
            var user = YtSession<AccountSession>.CurrentUser;
            // All three conditions must hold. For example, LoginAsync("t1", "u1", null) after an
            // SMS login as t1/u1 reuses that token and sends no request; passing any password
            // signs in again.
            if (password == null && user?.Tenant == tenant && user?.UserName == userName && _smsTokens.TryGetValue((tenant, userName), out var token))
            {
                _token = token;
                return Task.FromResult(new LoginResponseModel { Code = 0, Token = token });
            }
            return LoginV2Async(tenant, userName, password);
        }

        private async Task<LoginResponseModel> SignInAsync(string path, object data)
        {
            try
            {
                var result = await RequestAsync<LoginResponseModel>(HttpMethod.Post, path, data);
                // A non-zero Code clears any earlier token, so a rejected login leaves the client
                // signed out rather than on the previous account.
                _token = result.Code == 0 ? result.Token : null;
                return result;
            }
            catch (Exception ex)
            {
                // Network errors, timeouts and error statuses all end here and become Code -1
                // instead of an exception.
                _token = null;
                return new LoginResponseModel { Code = -1, Message = ex.Message };
            }
        }

        /// <summary>
        /// 调用云端接口 api/{path}：GET 时参数放在查询串，其他放在 JSON 正文
        /// </summary>
        protected async Task<TResult> RequestAsync<TResult>(HttpMethod method, string path, object data)
        {
            var uri = $"{Config.CloudBaseAddress.TrimEnd('/')}/api/{path}";
            // For GET the payload becomes the query string; for other methods the bare URI is used
            // and the payload goes in the body below.
            using var request = new HttpRequestMessage(method, method == HttpMethod.Get ? uri + ToQuery(data) : uri);
            if (method != HttpMethod.Get)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            }
            if (_token != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
            }
            else
            {
                // Without a token the request carries only the session's tenant Id.
                request.Headers.Add("TenantId", YtSession<Guid>.TenantId.ToString());
            }
            using var response = await _httpClient.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                // An error body that starts like JSON supplies its message field; any other body
                // gives the numeric status, for example "云端请求失败：502".
                throw new CustomException(text.StartsWith("{") ? (string)JObject.Parse(text)["message"] : $"云端请求失败：{(int)response.StatusCode}");
            }
            return JsonConvert.DeserializeObject<TResult>(text);
        }

        private static string ToQuery(object data)
        {
            if (data == null)
            {
                return string.Empty;
            }
            // Null properties are dropped. Strings are escaped as they are; other tokens use their
            // compact JSON text with quotes trimmed, so a Guid appears in its plain form. For
            // example, new { TenantId = id, Name = (string)null } gives "?TenantId=<id>".
            var pairs = JObject.FromObject(data).Properties().Where(p => p.Value.Type != JTokenType.Null)
                .Select(p => $"{p.Name}={Uri.EscapeDataString(p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Formatting.None).Trim('"'))}");
            // An object whose properties are all null still yields a lone "?".
            return "?" + string.Join("&", pairs);
        }
    }
}
