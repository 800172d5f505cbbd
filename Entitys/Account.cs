/*
 * Stores the tenant code, name, logo and Id alongside the user's login fields, so a later sign-in
 * can be checked against this row without the cloud.
 */
using Entitys.Extension;
using System;

namespace Entitys
{
    /// <summary>
    /// 本地账号（云端登录成功后保存，离线登录用）
    /// </summary>
    public class Account : EntityBase
    {
        /// <summary>商户号</summary>
        public string Tenant { get; set; }
        public string UserName { get; set; }
        /// <summary>密码（MD5）</summary>
        public string Password { get; set; }
        public string RealName { get; set; }
        public string TenantName { get; set; }
        public string Logo { get; set; }
        /// <summary>
        /// The tenant's Guid, kept apart from the Tenant code entered at login.
        /// </summary>
        public Guid TenantId { get; set; }
        /// <summary>最后登录时间</summary>
        public DateTime? LastModificationTime { get; set; }
    }
}
