/*
 * Plain record of a signed-in account: its Id, user name, real name, token, tenant Id and name,
 * and password. It holds no logic.
 */
using System;

namespace Common
{
    /// <summary>
    /// 登录会话，登录时按令牌存入 MemoryCache
    /// </summary>
    public class AccountSession
    {
        public Guid Id { get; set; }

        public string UserName { get; set; }

        public string RealName { get; set; }

        public string Token { get; set; }

        public Guid TenantId { get; set; }

        public string Tenant { get; set; }

        public string Password { get; set; }
    }
}
