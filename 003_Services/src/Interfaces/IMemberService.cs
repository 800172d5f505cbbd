using Services.Dto;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    /// <summary>
    /// 会员服务
    /// </summary>
    public interface IMemberService
    {
        /// <summary>
        /// 创建会员
        /// </summary>
        /// <param name="dto">会员参数</param>
        /// <returns>会员对象</returns>
        Task<MemberDto> CreateAsync(MemberCreateDto dto);

        /// <summary>
        /// 搜索会员
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        Task<List<MemberDto>> SearchAsync(string keyword);

        /// <summary>
        /// 重置会员密码
        /// </summary>
        /// <param name="dto">参数</param>
        /// <returns></returns>
        Task<bool> ResetPasswordAsync(MemberResetPasswordDto dto);

        /// <summary>
        /// 获取充值规则列表
        /// </summary>
        /// <returns></returns>
        Task<List<MemberRechargeRuleDto>> RechargeRuleAsync();

        /// <summary>
        /// 获取会员类型
        /// </summary>
        /// <returns></returns>
        Task<List<MemberTypeDto>> MemberTypeAsync();
    }
}
