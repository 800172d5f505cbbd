/*
 * Performs member-level operations by forwarding requests to _memberServiceApi under action names:
 * "Create", "ResetPassword", "Search", "AvailableActivity" and "MemberType". Each method returns
 * the service's typed result. CreateAsync fills default values and SearchAsync stops early on a
 * blank keyword, both before any call is made.
 */
using Common;
using Entitys.Extension;
using Repository;
using Services.Dto;
using Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services
{
    /// <summary>
    /// 会员服务类
    /// </summary>
    public class MemberCoreService : IMemberService
    {
        private readonly MemberRepository _repository;
        private readonly MemberBillRepository _memberBillRepository;
        private readonly IMemberBillService _memberBillService;
        private readonly MemberServiceApi _memberServiceApi;

        public MemberCoreService(MemberRepository repository, MemberBillRepository memberBillRepository, IMemberBillService memberBillService, MemberServiceApi memberServiceApi)
        {
            _repository = repository;
            _memberBillRepository = memberBillRepository;
            _memberBillService = memberBillService;
            _memberServiceApi = memberServiceApi;
        }

        /// <summary>
        /// 创建会员
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<MemberDto> CreateAsync(MemberCreateDto dto)
        {
            // ?? replaces only null, so an empty Remark or Birthday string is sent unchanged. A
            // null Remark becomes "无", and a null Birthday becomes today's date as yyyy-MM-dd.
            dto.Remark = dto.Remark ?? "无";
            dto.Birthday = dto.Birthday ?? DateTime.Now.ToString("yyyy-MM-dd");

            return await _memberServiceApi.SendAsync<MemberDto, MemberCreateDto>("Create", dto);
        }

        /// <summary>
        /// 重置密码
        /// </summary>
        /// <returns>true/false</returns>
        public async Task<bool> ResetPasswordAsync(MemberResetPasswordDto dto)
        {
            // The result comes back as dynamic and the cast to bool is bound at runtime, so a
            // value that does not convert to bool throws instead of yielding false.
            return (bool)await _memberServiceApi.SendAsync<dynamic, MemberResetPasswordDto>("ResetPassword", dto);
        }

        /// <summary>
        /// 搜索会员-手机号or名称模糊搜索
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public async Task<List<MemberDto>> SearchAsync(string keyword)
        {
            // Null, empty or whitespace keywords return an empty list without any remote call.
            if (string.IsNullOrWhiteSpace(keyword))
                return new List<MemberDto>();

            // The keyword is sent as the Name property of an anonymous object, whether it holds a
            // phone number or a name.
            dynamic param = new
            {
                Name = keyword,
            };
            return await _memberServiceApi.GetAsync<List<MemberDto>, dynamic>("Search", param);
        }

        /// <summary>
        /// 获取充值规则
        /// </summary>
        /// <returns></returns>
        public async Task<List<MemberRechargeRuleDto>> RechargeRuleAsync()
        {
            // The parameter is an empty anonymous object, so no filter values are sent with this
            // query.
            return await _memberServiceApi.GetAsync<List<MemberRechargeRuleDto>, dynamic>("AvailableActivity", new { });
        }

        public async Task<List<MemberTypeDto>> MemberTypeAsync()
        {
            return await _memberServiceApi.GetAsync<List<MemberTypeDto>, dynamic>("MemberType", new { });
        }
    }
}
