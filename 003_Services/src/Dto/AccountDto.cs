/*
 * Request and response shapes for account sign-in: password login, phone-code login, and the
 * AccountDto that AccountService builds and returns after either.
 */
using Common.Enums;
using System;

namespace Services.Dto
{
    public class AccountSmsLoginDto
    {
        /// <summary>
        /// 手机号
        /// </summary>
        public string Phone { get; set; }

        public string SmsCode { get; set; }
    }


    public class AccountLoginDto
    {
        /// <summary>
        /// 租户
        /// </summary>
        public string Tenant { get; set; }


        public string UserName { get; set; }


        public string Password { get; set; }
    }


    public class AccountDto
    {
        public Guid Id { get; set; }

        public string UserName { get; set; }

        public string RealName { get; set; }

        /// <summary>
        /// A new GUID string per sign-in, also used as the MemoryCache key of the session.
        /// </summary>
        public string Token { get; set; }

        public Guid TenantId { get; set; }

        public string Tenant { get; set; }
        
        public string TenantName { get; set; }

        /// <summary>
        /// The password as entered, or null after phone-code login.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// True unless a saved activation token exists and the cloud confirms it.
        /// </summary>
        public bool IsExpires { get; set; }

        public string[] Roles { get; set; }


        /// <summary>
        /// True when the user has a working record with no end date.
        /// </summary>
        public bool IsWorking { get; set; }


        /// <summary>
        /// 营业模式
        /// </summary>
        public int BusinessMode { get; set; }

        /// <summary>
        /// 门头LOGO
        /// </summary>
        public string Logo { get; set; }

        /// <summary>
        /// 服务器IP
        /// </summary>
        public string ServiceIp{ get; set; }
        /// <summary>
        /// Empty string rather than null when a code 0 cloud login gives no device code.
        /// </summary>
        public string DeviceCode { get; set; }
        public string Version { get; set; }
    }
}
