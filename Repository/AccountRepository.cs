/*
 * Reads and saves the local copy of a signed-in account, found by tenant code and user name.
 */
using Common;
using Entitys;
using SqlSugar;
using System;
using System.Threading.Tasks;

namespace Repository
{
    public class AccountRepository : RepositoryBase<Account>
    {
        public AccountRepository(ISqlSugarClient db) : base(db)
        {
        }

        /// <summary>
        /// 按商户号和用户名取本地账号，无则 null
        /// </summary>
        public Task<Account> GetAccountInfoAsync(string tenant, string userName)
        {
            return GetFirstAsync(x => x.Tenant == tenant && x.UserName == userName);
        }

        /// <summary>
        /// 首次在线登录后保存本地账号（密码存 MD5，验证码登录无密码；租户取当前会话）
        /// </summary>
        public Task<bool> CreateAccountInfoAsync(Guid id, string tenant, string userName, string password, string tenantName, string realName, string logo)
        {
            // This goes through InsertAsync, which RepositoryBase does not override, so TenantId
            // is taken from the session here and LastModificationTime is set to now. A null
            // password stays null instead of being hashed.
            return InsertAsync(new Account
            {
                Id = id,
                Tenant = tenant,
                UserName = userName,
                Password = password == null ? null : Utils.Get_MD5(password),
                TenantName = tenantName,
                RealName = realName,
                Logo = logo,
                TenantId = YtSession<Guid>.TenantId,
                LastModificationTime = DateTime.Now
            });
        }
    }
}
