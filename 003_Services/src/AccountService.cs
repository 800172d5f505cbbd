/*
 * Signs users in against a cloud service and keeps a local account row and the process session in
 * step with it. LoginAsync (tenant, user name, password) and SmsLoginAsync (phone and code) each
 * log an ActivationApi client in, then hand over to SignInAsync. Each also passes a delegate that
 * logs every further cloud client in the same way. SignInAsync loads the cloud profile, creates
 * the local account if needed, checks the password, caches an AccountSession under a new GUID
 * token, sets the YtSession values, pulls sync data and saves the account. Later calls read
 * YtSession<AccountSession>.CurrentUser and log a fresh client in with its stored tenant, user
 * name and password before each request.
 */
using AutoMapper;
using Common;
using Common.ServiceApi.ResponseModel;
using Entitys;
using Repository;
using Services.Dto;
using Services.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Caching;
using System.Threading.Tasks;

namespace Services
{
    public class AccountService : IAccountService
    {
        /// <summary>
        /// Local accounts, looked up by tenant plus user name; SignInAsync creates, re-reads and
        /// updates rows here.
        /// </summary>
        private readonly AccountRepository _repository;
        /// <summary>
        /// Queried only for the user's working record with no end date.
        /// </summary>
        private readonly WorkingRecordRepository _workingRecordRepository;

        private readonly ActivationApi _serviceApi;

        public AccountService(AccountRepository repository, WorkingRecordRepository workingRecordRepository, ActivationApi serviceApi)
        {
            this._repository = repository;
            _workingRecordRepository = workingRecordRepository;
            _serviceApi = serviceApi;
        }

        /// <summary>
        /// 登陆
        /// </summary>
        /// <param name="tenant"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public async Task<AccountDto> LoginAsync(string tenant, string userName, string password)
        {
            // Drops the cache entry whose key is the tenant code written twice, e.g. tenant "abc"
            // gives key "abcabc".
            MemoryCache.Default.Remove($"{tenant}{tenant}");
            var svc = new ActivationApi();
            var loginResult = await svc.LoginV2Async(tenant, userName, password);
            // Only code -2 stops here with the cloud's message. Any other failure code still
            // reaches SignInAsync, where a stored MD5 match of the password can let the user in.
            if (loginResult.Code == -2) throw new CustomException(loginResult.Message, -1);
            // The lambda repeats this password login on each extra cloud client that SignInAsync
            // creates.
            return await SignInAsync(svc, loginResult, tenant, userName, password, c => c.LoginV2Async(tenant, userName, password));
        }

        /// <summary>
        /// 云端登录之后：本地账户（无则创建）、令牌与会话、拉取同步数据。
        /// password 为 null 时是验证码登录：云端已校验，不比对也不改本地密码
        /// </summary>
        private async Task<AccountDto> SignInAsync(ActivationApi svc, LoginResponseModel loginResult, string tenant, string userName, string password, Func<CloudApiBase, Task> cloudLogin)
        {
            // This first read only decides whether a local row must be created; the row is read
            // again after that step.
            var entity = await _repository.GetAccountInfoAsync(tenant, userName);
            // When the cloud returns tenant info, its TenantId goes into the session before the
            // local account is known; it is overwritten later from the account.
            var accountInfo = await svc.GetTenantInfoAsync<AccountDto>();
            if (accountInfo != null)
            {
                YtSession<Guid>.TenantId = accountInfo.TenantId;
            }
            // These stay empty unless the cloud login returned code 0.
            string tenantName = string.Empty, realName = string.Empty, logo = string.Empty, deviceCode = string.Empty;
            if (loginResult.Code == 0)
            {
                var userSvc = new UserApi();
                // Each cloud client needs its own login; going through the delegate gives it the
                // same login mode as the first client.
                await cloudLogin(userSvc);
                var property = await userSvc.GetMyPropertyAsync();
                tenantName = property.tenantName;
                // User name "1001" is always shown as "管理员" in place of the cloud name.
                realName = userName == "1001" ? "管理员" : property.name;
                logo = property.logo;
                deviceCode = property.deviceCode ?? "";
            }

            // A local row is created only after a code 0 cloud login. Its Id comes from the cloud
            // tenant info or a new GUID, and for phone-code login the password passed is null.
            if (loginResult.Code == 0 && entity == null)
            {
                await _repository.CreateAccountInfoAsync(accountInfo?.Id ?? Guid.NewGuid(), tenant, userName, password, tenantName,
                    realName, logo);
            }

            entity = await _repository.GetAccountInfoAsync(tenant, userName);
            // Null here means no local row existed and none was created, for example an unknown
            // account whose cloud login failed.
            if (entity == null) throw new CustomException("账号或密码错误", -1);
            // 云端已登录时，验证码登录与验证码登录所建（尚无密码）的本地账户不比对密码
            if (!((loginResult.Code == 0 && (password == null || entity.Password == null || entity.Password == password)) || entity.Password == Utils.Get_MD5(password)))
            {
                throw new CustomException("账号或密码错误", -1);
            }

            var dto = MapperUtil.GetMapper().Map<Account, AccountDto>(entity);
            // IsExpires starts true and turns false only if the saved activation token file exists
            // and the cloud verifies it; ActivationAsync writes that file.
            dto.IsExpires = true;
            // The password is kept as entered (null for phone-code login) on the dto that is
            // mapped into the cached session.
            dto.Password = password;
            if (File.Exists(Config.AuthPath))
            {
                var authToken = File.ReadAllText(Config.AuthPath);
                var exits = await svc.VerificationAsync(authToken);
                dto.IsExpires = !exits;
            }

            var record = await GetWorkingRecord(dto.Id);
            // A new GUID per sign-in is both the returned token and the MemoryCache key. The
            // indexer stores the entry with no expiration time, and QuitAsync removes it.
            var token = Guid.NewGuid();
            // An open working record (no EndDate) by this user marks the user as working.
            dto.IsWorking = record != null;
            dto.Token = token.ToString();
            var model = MapperUtil.GetMapper().Map<AccountDto, AccountSession>(dto);
            MemoryCache.Default[dto.Token] = model;
            // These overwrite the session values set earlier, TenantId included, with those of the
            // local account.
            YtSession<Guid>.TenantId = dto.TenantId;
            YtSession<string>.Name = dto.RealName;
            YtSession<Guid>.Id = dto.Id;
            YtSession<bool>.WorkingStatus = dto.IsWorking;
            YtSession<string>.TenantName = tenantName;
            // Sync is pulled before the account is saved, so if it throws, the password hash,
            // names, logo and modification time are not written.
            await PullSyncDataAsync(cloudLogin);
            // LastLoginInfoAsync orders by this time to find the most recently signed-in account.
            entity.LastModificationTime = DateTime.Now;
            // Brings the stored value to the MD5 of the entered password; skipped for phone-code
            // login.
            if (password != null && entity.Password != Utils.Get_MD5(password))
            {
                entity.Password = Utils.Get_MD5(password);
            }

            // An empty cloud name keeps the stored real name, while TenantName and Logo below are
            // written even when empty.
            if (!string.IsNullOrWhiteSpace(realName))
            {
                entity.RealName = realName;
            }

            entity.TenantName = tenantName;
            entity.Logo = logo;
            // The returned dto takes the cloud values as they are, empty ones included.
            dto.RealName = realName;
            dto.TenantName = tenantName;
            dto.Logo = logo;
            dto.DeviceCode = deviceCode;
            await _repository.UpdateAsync(entity);
            return dto;
        }

        /// <summary>
        ///  清除当前用户缓存
        /// </summary>
        public void RemoveCache()
        {
            YtSession<Guid?>.TenantId = null;
            YtSession<Guid?>.Id = null;
            YtSession<string>.Name = string.Empty;
        }

        /// <summary>
        /// 拉取同步数据
        /// </summary>
        /// <returns></returns>
        private static async Task PullSyncDataAsync(Func<CloudApiBase, Task> cloudLogin)
        {
            var syncService = new SyncServiceApi();
            // The sync client is logged in through the same delegate before PullAsync(0) runs.
            await cloudLogin(syncService);
            await syncService.PullAsync(0);
        }

        /// <summary>
        /// 激活
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<bool> ActivationAsync(AccountActivationDto dto)
        {
            var user = YtSession<AccountSession>.CurrentUser;
            var svc = new ActivationApi();
            // Logs in with the password cached in the current session.
            await svc.LoginAsync(user.Tenant, user.UserName, user.Password);
            var token = await svc.ActivationAsync(dto.Code);
            var account = await _repository.GetAccountInfoAsync(user.Tenant, user.UserName);
            // The token's third dot-separated part is parsed as the tenant GUID, e.g.
            // "x.y.<guid>". Fewer than three parts, or a third part that is not a GUID, throws
            // before anything is saved.
            var tokenCr = token.Split('.');
            account.TenantId = Guid.Parse(tokenCr[2]);
            await _repository.UpdateAsync(account);
            user.TenantId = account.TenantId;
            // Replacing the cached session under the current token lets later requests see the new
            // TenantId.
            MemoryCache.Default[YtSession<AccountSession>.CurrentUser.Token] = user;
            // Written last; SignInAsync reads this file to decide IsExpires.
            File.WriteAllText(Config.AuthPath, token);
            return true;
        }

        /// <summary>
        /// 手机号验证码登录：云端校验验证码，商户号与账号取自云端
        /// </summary>
        public async Task<AccountDto> SmsLoginAsync(string phone, string smsCode)
        {
            var svc = new ActivationApi();
            var loginResult = await svc.SmsLoginAsync(phone, smsCode);
            // Unlike password login, any non-zero code fails here, so SignInAsync always sees code
            // 0 on this path.
            if (loginResult.Code != 0) throw new CustomException(loginResult.Message, -1);
            var accountInfo = await svc.GetTenantInfoAsync<AccountDto>();
            // Tenant and user name come from the cloud. A null password makes SignInAsync skip the
            // password check and update, and each extra client logs in from the already logged-in
            // svc.
            return await SignInAsync(svc, loginResult, accountInfo.Tenant, accountInfo.UserName, null, c => c.LoginAsync(svc));
        }

        public async Task<AccountDto> LastLoginInfoAsync()
        {
            // The row with the latest LastModificationTime, which SignInAsync sets on each
            // sign-in, is the last signed-in account; only its user name and tenant are returned.
            var account = await _repository.AsQueryable().OrderByDescending(x => x.LastModificationTime).FirstAsync();
            if (account != null)
            {
                return new AccountDto() { UserName = account.UserName, Tenant = account.Tenant };
            }

            return null;
        }

        private async Task<WorkingRecord> GetWorkingRecord(Guid userId)
        {
            // An open record is one this user created that has no EndDate.
            return await _workingRecordRepository.GetSingleAsync(x => x.EndDate == null && x.CreatorId == userId);
        }

        public bool QuitAsync(Guid token)
        {
            // Only the cached session is removed; YtSession values stay as they were, and the
            // result is always true.
            MemoryCache.Default.Remove(token.ToString());
            return true;
        }

        public async Task<List<AccountDto>> GetListAsync()
        {
            var result = await _repository.GetListAsync();
            return MapperUtil.GetMapper().Map<List<Account>, List<AccountDto>>(result);
        }

        /// <summary>
        /// 获取托管信息
        /// </summary>
        /// <returns></returns>
        public async Task<TenantInfoResponseModel> GetTenantInfoAsync()
        {
            // Each method from here builds a new client and logs it in with the current session's
            // credentials before its single request.
            var user = YtSession<AccountSession>.CurrentUser;
            var svc = new TenantApi();
            await svc.LoginAsync(user.Tenant, user.UserName, user.Password);
            return await svc.GetInfoAsync(user.TenantId);
        }

        public async Task<string> GetUserConfigurationAsync()
        {
            var user = YtSession<AccountSession>.CurrentUser;
            var svc = new UserApi();
            await svc.LoginAsync(user.Tenant, user.UserName, user.Password);
            return await svc.GetUserConfigurationAsync();
        }

        public async Task<string> GetUserRoleMenusAsync()
        {
            var user = YtSession<AccountSession>.CurrentUser;
            var svc = new UserApi();
            await svc.LoginAsync(user.Tenant, user.UserName, user.Password);
            return await svc.GetUserRoleMenusAsync();
        }

        public async Task<UserPropertyResponseModel> GetUserPropertyAsync()
        {
            var user = YtSession<AccountSession>.CurrentUser;
            var svc = new UserApi();
            await svc.LoginAsync(user.Tenant, user.UserName, user.Password);
            return await svc.GetMyPropertyAsync();
        }

        public async Task<bool> UpdateIpAddressAsync(Guid tenantId, string tenant, string username, string password, string ipAddress)
        {
            // Credentials come from the arguments, not the session, so no cached session is
            // needed; UpdateDeviceCodeAsync works the same way.
            var svc = new TenantApi();
            await svc.LoginAsync(tenant, username, password);
            return await svc.UpdateServiceIpAsync(tenantId, ipAddress);
        }

        public async Task<bool> UpdateDeviceCodeAsync(Guid tenantId, string tenant, string username, string password, string deviceCode)
        {
            var svc = new TenantApi();
            await svc.LoginAsync(tenant, username, password);
            return await svc.UpdateDeviceCodeAsync(tenantId, deviceCode);
        }
    }
}
