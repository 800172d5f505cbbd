using Common.ServiceApi.ResponseModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Services.Dto;

namespace Services.Interfaces
{
    /// <summary>
    /// 管理账户服务
    /// </summary>
    public interface IAccountService
    {
        /// <summary>
        /// 账户登录
        /// </summary>
        /// <param name="tenant"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        Task<AccountDto> LoginAsync(string tenant ,string userName, string password);

        /// <summary>
        /// 手动激活deviceId
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<bool> ActivationAsync(AccountActivationDto dto);

        /// <summary>
        /// 账户手机号验证码登录
        /// </summary>
        /// <param name="phone"></param>
        /// <param name="smsCode"></param>
        /// <returns></returns>
        Task<AccountDto> SmsLoginAsync(string phone, string smsCode);

        /// <summary>
        /// 获取登录历史记录
        /// </summary>
        /// <returns></returns>
        Task<List<AccountDto>> GetListAsync();
        /// <summary>
        /// 最后一次登录信息
        /// </summary>
        /// <returns></returns>
        Task<AccountDto> LastLoginInfoAsync();
        /// <summary>
        /// 退出
        /// </summary>
        /// <returns></returns>
        bool QuitAsync(Guid token);

        /// <summary>
        /// 获取公司信息
        /// </summary>
        /// <returns></returns>
        Task<TenantInfoResponseModel> GetTenantInfoAsync();

        /// <summary>
        /// 获取用户配置
        /// </summary>
        /// <returns></returns>
        Task<string> GetUserConfigurationAsync();

        /// <summary>
        /// 获取用户权限菜单
        /// </summary>
        /// <returns></returns>
        Task<string> GetUserRoleMenusAsync();


        /// <summary>
        /// Fetches the current user's properties from the service.
        /// </summary>
        Task<UserPropertyResponseModel> GetUserPropertyAsync();

        /// <summary>
        /// Re-sends the login credentials together with the new IP address of this terminal.
        /// </summary>
        Task<bool> UpdateIpAddressAsync(Guid tenantId ,string tenant, string username , string password, string ipAddress);

        /// <summary>
        /// 更新自助设备
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="tenant"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        Task<bool> UpdateDeviceCodeAsync(Guid tenantId, string tenant, string username, string password, string deviceCode);
    }
}
