/*
 * Handles member bill operations. Most methods pass their DTO to _memberServiceApi under an action
 * name such as "Bills", "Recharge" or "Refund" and return its typed result. GetListAsync and
 * RechargeAsync adjust the request before sending it. The two GetMemberBalanceAsync overloads work
 * differently: they read MemberBill rows through _memberBillRepository and compute balances
 * locally, with no remote call.
 */
using Common;
using Entitys;
using Repository;
using Services.Dto;
using Services.Dto.MemberBills;
using Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Services
{
    /// <summary>
    /// 会员服务类
    /// </summary>
    public class MemberBillCoreService : IMemberBillService
    {
        private readonly MemberRepository _repository;
        /// <summary>
        /// Source of the MemberBill rows that the two balance methods sum locally; the other
        /// methods go through _memberServiceApi instead.
        /// </summary>
        private readonly MemberBillRepository _memberBillRepository;
        private readonly MemberServiceApi _memberServiceApi;

        public MemberBillCoreService(MemberRepository repository, MemberBillRepository memberBillRepository,MemberServiceApi memberServiceApi)
        {
            _repository = repository;
            _memberBillRepository = memberBillRepository;
            _memberServiceApi = memberServiceApi;
        }

        /// <summary>
        /// 获取金额账单
        /// </summary>
        /// <returns></returns>
        public async Task<List<MemberBillDto>> GetListAsync(MemberBillRequestDto requestDto)
        {
            // PageIndex 1 and 0 both give SkipCount 0 below, so this reset only changes the
            // PageIndex value sent on with the request.
            if (requestDto.PageIndex == 1)
                requestDto.PageIndex = 0;

            // Skip count is (PageIndex - 1) * PageSize, floored at zero: PageIndex 3 with PageSize
            // 20 gives 40, and PageIndex 0 or 1 gives 0. The DTO is modified in place before it is
            // passed on.
            requestDto.SkipCount = Math.Max(requestDto.PageIndex - 1, 0) * requestDto.PageSize;
            return await _memberServiceApi.GetAsync<List<MemberBillDto>, MemberBillRequestDto>("Bills", requestDto);
        }

        /// <summary>
        /// 存至金额
        /// </summary>
        /// <returns></returns>
        public async Task<MemberBill> CreateAsync(CreateMemberBillDto dto)
        {
            return await _memberServiceApi.SendAsync<MemberBill, CreateMemberBillDto>("Create", dto);
        }

        /// <summary>
        /// 会员充值
        /// </summary>
        /// <param name="rechargeDto"></param>
        /// <returns></returns>
        public async Task<decimal> RechargeAsync(MemberRechargeDto rechargeDto)
        {
            // The value in GiveAmount overwrites GiftAmount before the request is sent, so any
            // GiftAmount set by the caller is discarded.
            rechargeDto.GiftAmount = rechargeDto.GiveAmount;
            return await _memberServiceApi.SendAsync<decimal, MemberRechargeDto>("Recharge",rechargeDto);
        }

        /// <summary>
        /// 会员预充值
        /// </summary>
        /// <param name="rechargeDto"></param>
        /// <returns></returns>
        public async Task<string> PreRechargeAsync(MemberPreRechargeDto rechargeDto)
        {
            return await _memberServiceApi.SendAsync<string, MemberPreRechargeDto>("PreRecharge", rechargeDto);
        }


        /// <summary>
        /// 会员预扣款支付成功
        /// </summary>
        /// <returns></returns>
        public async Task<bool> PaySuccessAsync(MemberPaySuccessDto dto)
        {
            return await _memberServiceApi.SendAsync<bool, MemberPaySuccessDto>("PaySuccess", dto);
        }

        /// <summary>
        /// 会员预扣款
        /// </summary>
        /// <param name="transactionDto"></param>
        /// <returns></returns>
        public async Task<bool> TransactionAsync(MemberTransactionDto transactionDto)
        {
            return await _memberServiceApi.SendAsync<bool, MemberTransactionDto>("Transaction", transactionDto);
        }

        /// <summary>
        /// 重置密码
        /// </summary>
        /// <returns>true/false</returns>
        public async Task<bool> ResetPasswordAsync(MemberResetPasswordDto dto)
        {
            return await _memberServiceApi.SendAsync<bool, MemberResetPasswordDto>("ResetPassword", dto);
        }

        /// <summary>
        /// 会员转账
        /// </summary>
        /// <returns></returns>
        public async Task<bool> TransferAsync(MemberTransferDto dto)
        {
            return await _memberServiceApi.SendAsync<bool, MemberTransferDto>("Transfer", dto);
        }

        /// <summary>
        /// 账单作废
        /// </summary>
        /// <param name="billId"></param>
        /// <returns></returns>
        public async Task<bool> RevocationAsync(Guid billId)
        {
            // The bare Guid is the request payload here rather than a DTO.
            return await _memberServiceApi.SendAsync<bool, Guid>("Revocation", billId);
        }

        /// <summary>
        /// 会员退款
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<bool> RefundAsync(MemberRefundDto dto)
        {
            return await _memberServiceApi.SendAsync<bool, MemberRefundDto>("Refund", dto);
        }

        /// <summary>
        /// 订单退会员款项
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<bool> OrderRefundAsync(MemberOrderRefundDto dto)
        {
            return await _memberServiceApi.SendAsync<bool, MemberOrderRefundDto>("OrderRefund", dto);
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <returns></returns>
        public async Task<bool> OrderRevocationAsync(Dto.Members.MemberRevocationRechargeDto dto)
        {
            // Sent under the action name RevocationRecharge, which differs from this method's
            // name.
            return await _memberServiceApi.SendAsync<bool, Dto.Members.MemberRevocationRechargeDto>("RevocationRecharge", dto);
        }

        /// <summary>
        /// 批量获取会员余额
        /// </summary>
        /// <param name="memberIds"></param>
        /// <returns></returns>
        public async Task<Dictionary<Guid, decimal>> GetMemberBalanceAsync(List<Guid> memberIds)
        {
            // Returned as is when no bills match, so the caller gets an empty dictionary rather
            // than a zero for each requested id.
            var result = new Dictionary<Guid, decimal>();
            //获取所有会员流水
            var bills = await _memberBillRepository.GetListAsync(x => memberIds.Contains(x.MemberId));

            if (!bills.Any())
                return result;

            // Bills are read in one query and then filtered per member in memory. Once any bill
            // exists, every id in memberIds gets an entry, with 0 for ids that have no bills, and
            // a repeated id just rewrites the same value.
            foreach (var item in memberIds)
            {
                var rechargeAmount = bills.Where(x => x.MemberBillType == (int)MemberBillTypeEnum.RechargeIn).Where(x => x.MemberId == item).Sum(x => x.Amount);
                var transferInAmount = bills.Where(x => x.MemberBillType == (int)MemberBillTypeEnum.AmountGift).Where(x => x.MemberId == item).Sum(x => x.Amount);
                var consumerAmount = bills.Where(x => x.MemberBillType == (int)MemberBillTypeEnum.AmountSpread).Where(x => x.MemberId == item).Sum(x => x.Amount);
                var transferOutAmount = bills.Where(x => x.MemberBillType == (int)MemberBillTypeEnum.AgentAmount).Where(x => x.MemberId == item).Sum(x => x.Amount);
                // Balance is RechargeIn + AmountGift - AmountSpread - AgentAmount, and bills of
                // any other type do not count. Example: 100 recharged, 20 gift, 30 spread and 10
                // agent gives 80.
                result[item] = rechargeAmount + transferInAmount - consumerAmount - transferOutAmount;
            }

            return result;
        }

        /// <summary>
        /// 获取会员余额
        /// </summary>
        /// <param name="memberId"></param>
        /// <returns></returns>
        public async Task<decimal> GetMemberBalanceAsync(Guid memberId)
        {
            //获取所有会员流水
            var bills = await _memberBillRepository.GetListAsync(x => x.MemberId == memberId);

            //余额+充值赠送-开桌（结账）-退款
            var rechargeAmount = bills.Where(x => x.MemberBillType == (int)MemberBillTypeEnum.RechargeIn).Sum(x => x.Amount);

            var transferInAmount = bills.Where(x => x.MemberBillType == (int)MemberBillTypeEnum.AmountGift).Sum(x => x.Amount);

            var consumerAmount = bills.Where(x => x.MemberBillType == (int)MemberBillTypeEnum.AmountSpread).Sum(x => x.Amount);

            var transferOutAmount = bills.Where(x => x.MemberBillType == (int)MemberBillTypeEnum.AgentAmount).Sum(x => x.Amount);

            // Same formula as the batch overload. With no bills every Sum is 0, so a member
            // without history gets 0 here, while the batch overload omits that id entirely.
            return rechargeAmount + transferInAmount - consumerAmount - transferOutAmount;
        }
    }
}
