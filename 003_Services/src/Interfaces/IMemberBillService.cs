using Services.Dto.MemberBills;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Entitys;
using Services.Dto;
using Services.Dto.Members;

namespace Services.Interfaces
{
    /// <summary>
    /// 会员账单服务
    /// </summary>
    public interface IMemberBillService
    {
        /// <summary>
        /// 获取会员账单历史
        /// </summary>
        /// <returns></returns>
        Task<List<MemberBillDto>> GetListAsync(MemberBillRequestDto requestDto);

        /// <summary>
        /// 创建账单
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<MemberBill> CreateAsync(CreateMemberBillDto dto);
        /// <summary>
        /// 会员充值
        /// </summary>
        /// <param name="dto">充值参数</param>
        /// <returns></returns>
        Task<decimal> RechargeAsync(MemberRechargeDto dto);

        /// <summary>
        /// 预充值
        /// </summary>
        /// <param name="dto">参数</param>
        /// <returns></returns>
        [Obsolete]
        Task<bool> TransactionAsync(MemberTransactionDto dto);

        /// <summary>
        /// 重置会员密码
        /// </summary>
        /// <param name="dto">参数</param>
        /// <returns></returns>
        Task<bool> ResetPasswordAsync(MemberResetPasswordDto dto);

        /// <summary>
        /// 会员转赠余额
        /// </summary>
        /// <param name="dto">参数</param>
        /// <returns></returns>
        Task<bool> TransferAsync(MemberTransferDto dto);

        /// <summary>
        /// 撤销充值
        /// </summary>
        /// <param name="billNo">账单号</param>
        /// <returns></returns>
        Task<bool> RevocationAsync(Guid billNo);

        /// <summary>
        /// 余额退款
        /// </summary>
        /// <param name="dto">参数</param>
        /// <returns></returns>
        Task<bool> RefundAsync(MemberRefundDto dto);

        /// <summary>
        /// 订单支付余额退款
        /// </summary>
        /// <param name="dto">参数</param>
        /// <returns></returns>
        Task<bool> OrderRefundAsync(MemberOrderRefundDto dto);

        /// <summary>
        /// 获取会员余额
        /// </summary>
        /// <param name="memberId">会员Id</param>
        Task<decimal> GetMemberBalanceAsync(Guid memberId);

        /// <summary>
        /// 获取会员余额
        /// </summary>
        /// <param name="memberIds">会员Id列表</param>
        Task<Dictionary<Guid, decimal>> GetMemberBalanceAsync(List<Guid> memberIds);


        /// <summary>
        /// 预充值
        /// </summary>
        /// <param name="rechargeDto"></param>
        /// <returns></returns>
        Task<string> PreRechargeAsync(MemberPreRechargeDto rechargeDto);

        /// <summary>
        /// 订单支付
        /// </summary>
        /// <param name="rechargeDto"></param>
        /// <returns></returns>
        Task<bool> PaySuccessAsync(MemberPaySuccessDto rechargeDto);


        /// <summary>
        /// 会员充值撤销
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<bool> OrderRevocationAsync(MemberRevocationRechargeDto dto);
    }
}
