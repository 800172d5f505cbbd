/*
 * Manages members: creating one fills in a generated member number when none is given, and
 * searching matches on phone, real name or member number, then attaches each result's balance from
 * the bill service. Password resets are passed to the bill service. Recharge rules and member
 * types always come back empty. A shared mapper converts between DTOs and entities in both
 * directions.
 */
using AutoMapper;
using Common;
using Entitys;
using Repositorys;
using Services;
using Services.Dto;
using Services.Interfaces;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Services
{

    public class MemberService : IMemberService
    {
        private readonly Repository.MemberRepository _repository;
        private readonly Repository.MemberBillRepository _memberBillRepository;
        private readonly Services.Interfaces.IMemberBillService _memberBillService;
        public MemberService(Repository.MemberRepository repository, Repository.MemberBillRepository memberBillRepository, Services.Interfaces.IMemberBillService memberBillService)
        {
            _repository = repository;
            _memberBillRepository = memberBillRepository;
            _memberBillService = memberBillService;
        }

        public async Task<MemberDto> CreateAsync(MemberCreateDto dto)
        {
            if (string.IsNullOrWhiteSpace(dto.MemberNo))
            {
                // A blank or whitespace-only member number is replaced before mapping, so the
                // inserted entity always carries one.
                dto.MemberNo = Common.Utils.GetRandomOrderNoString(8);
            }
            var entity = Common.MapperUtil.GetMapper().Map<MemberCreateDto, Member>(dto);
            var res = await _repository.InsertReturnEntityAsync(entity);
            // The result is mapped from the entity returned by the insert, not from the input.
            return Common.MapperUtil.GetMapper().Map<Member, MemberDto>(res);
        }

        public  async Task<List<MemberDto>> SearchAsync(string keyword)
        {
            // Each field is checked with Contains and the checks are OR'd, so a match on any one
            // field includes the member.
            var members = await _repository.GetListAsync(x => x.Phone.Contains(keyword) || x.RealName.Contains(keyword) || x.MemberNo.Contains(keyword));
            var dtolist = Common.MapperUtil.GetMapper().Map<List<Member>, List<MemberDto>>(members);

            var balances = await _memberBillService.GetMemberBalanceAsync(dtolist.Select(x => x.Id).ToList());
            // With no balances at all, the DTOs come back with Balance left as mapped.
            if (!balances.Any())
            {
                return dtolist;
            }
            // Each member's Id is looked up directly, so a non-empty balance result must hold an
            // entry for every listed member.
            foreach (var item in dtolist)
            {
                // 注意：Dictionary[key]，key 是会员ID
                item.Balance = balances[item.Id];
            }
            return dtolist;
        }

        /// <summary>
        /// 重置会员密码
        /// </summary>
        public async Task<bool> ResetPasswordAsync(MemberResetPasswordDto dto)
        {
            // The bill service's result is returned unchanged.
            return await _memberBillService.ResetPasswordAsync(dto);
        }

        /// <summary>
        /// 充值规则列表：本地不存充值规则，返回空列表
        /// </summary>
        public async Task<List<MemberRechargeRuleDto>> RechargeRuleAsync()
        {
            return new List<MemberRechargeRuleDto>();
        }

        /// <summary>
        /// 会员类型：本地不存会员类型，返回空列表
        /// </summary>
        public async Task<List<MemberTypeDto>> MemberTypeAsync()
        {
            return new List<MemberTypeDto>();
        }
    }
}
