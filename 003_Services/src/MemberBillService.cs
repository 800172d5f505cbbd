/*
 * Keeps members' stored-value accounts as a ledger of bills: each recharge, spend, transfer or
 * refund is inserted as a MemberBill row, and nothing stores a running balance. The balance is
 * always recomputed by summing the member's bills by type, adding recharges and incoming transfers
 * and subtracting spends, outgoing transfers and type-6 refunds. Most write paths build a
 * CreateMemberBillDto, stamp it with a bill type and go through CreateAsync, which assigns the
 * bill number and creation time. Recharge, transfer and refund read the balance after or before
 * writing, so the order of insert and balance read decides which bills the result includes.
 */
using AutoMapper;
using Common;
using Entitys;
using Repository;
using Services.Dto;
using Services.Dto.MemberBills;
using Services.Dto.Members;
using Services.Interfaces;
using SqlSugar;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Services
{
    public class MemberBillService:IMemberBillService
    {
        /// <summary>
        /// Member repository, used for name and phone lookups, password changes and checking that a
        /// member exists.
        /// </summary>
        private readonly MemberRepository _repository;
        private readonly MemberBillRepository _memberBillRepository;

        public MemberBillService(MemberRepository repository, MemberBillRepository memberBillRepository)
        {
            this._repository = repository;
            this._memberBillRepository = memberBillRepository;
        }

        /// <summary>
        /// Always reads page 1, so PageSize alone sets how many bills come back; the Amount &gt;= 0
        /// filter leaves out negative bills such as those written by OrderRefundAsync.
        /// </summary>
        public async Task<List<MemberBillDto>> GetListAsync(MemberBillRequestDto requestDto)
        {
            var res =  await _memberBillRepository.GetPageListAsync(x => x.Amount >= 0, new PageModel {
                PageIndex = 1,
                PageSize = requestDto.PageSize,
            });
            var memberIds = res.Select(x => x.MemberId).ToList();
            // All members for the page are fetched in one query and matched in memory, not one
            // query per bill.
            var members = await _repository.GetListAsync(x => memberIds.Contains(x.Id));
            var resList = MapperUtil.GetMapper().Map<List<MemberBillDto>>(res);
            foreach (var item in resList)
            {
                // A bill whose member no longer exists still appears, with null name and phone.
                var member = members.FirstOrDefault(x => x.Id == item.MemberId);
                item.CreateDevice = "POS";
                item.MemberName = member?.RealName;
                item.Phone = member?.Phone;
            }
            return resList;
            
        }

        /// <summary>
        /// 新增账单
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<MemberBill> CreateAsync(CreateMemberBillDto dto)
        {
            var entity = MapperUtil.GetMapper().Map<MemberBill>(dto);
            // Bill numbers come from the random generator with length 12 and prefix argument "M";
            // the creation time is local server time.
            entity.BillNo = Utils.GetRandomOrderNoString(12, "M");
            entity.CreationTime = DateTime.Now;
            return await _memberBillRepository.InsertReturnEntityAsync(entity);
        }

        /// <summary>
        /// 充值
        /// </summary>
        /// <param name="rechargeDto"></param>
        /// <returns></returns>
        public async Task<decimal> RechargeAsync(MemberRechargeDto rechargeDto)
        {
            var dto = MapperUtil.GetMapper().Map<CreateMemberBillDto>(rechargeDto);
            dto.MemberBillType = (int)MemberBillTypeEnum.RechargeIn;
            // The bill is inserted before the balance is read, so the returned balance already
            // includes this recharge.
            await CreateAsync(dto);
            return await GetMemberBalanceAsync(rechargeDto.MemberId);
        }

        /// <summary>
        /// 预充值
        /// </summary>
        /// <param name="rechargeDto"></param>
        /// <returns></returns>
        public async Task<string> PreRechargeAsync(MemberPreRechargeDto rechargeDto)
        {
            var dto = MapperUtil.GetMapper().Map<CreateMemberBillDto>(rechargeDto);
            // Type 7 is not one of the types the balance methods sum, so a pre-recharge adds
            // nothing to the balance until PaySuccessAsync switches it to RechargeIn. The bill
            // number is returned so the payment callback can find the bill.
            dto.MemberBillType = 7;
            var res = await CreateAsync(dto);
            return res.BillNo;
        }

        /// <summary>
        /// 支付成功
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<bool> PaySuccessAsync(MemberPaySuccessDto dto)
        {
            // Looks the pending bill up by the number PreRechargeAsync returned, then records
            // payment details and turns it into a counted recharge.
            var entity = await _memberBillRepository.GetFirstAsync(x => x.BillNo == dto.BillNo);
            entity.PayMethod = dto.PayMethod;
            entity.PaidAmount = dto.PaidAmount;
            entity.MemberBillType = (int)MemberBillTypeEnum.RechargeIn;
            entity.PaidDate = DateTime.Now;
            return await _memberBillRepository.UpdateAsync(entity);
        }

        /// <summary>
        /// 转账
        /// </summary>
        /// <param name="transactionDto"></param>
        /// <returns></returns>
        public async Task<bool> TransactionAsync(MemberTransactionDto transactionDto)
        {
            var dto = MapperUtil.GetMapper().Map<CreateMemberBillDto>(transactionDto);
            dto.MemberBillType = (int)MemberBillTypeEnum.AmountSpread;
            // Mapped as AmountSpread, so the amount is subtracted from the member's balance.
            var entity = await CreateAsync(dto);
            return entity != null;
        }

        /// <summary>
        /// 会员账单密码修改
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<bool> ResetPasswordAsync(MemberResetPasswordDto dto)
        {
            var member = await _repository.GetFirstAsync(x => x.Id == dto.Id);
            if (member == null)
            {
                throw new Exception("会员错误");
            }

            // The old password is compared as stored on the member, and a mismatch throws before
            // anything is written.
            if(dto.OldPassword != member.Paasword)
            {
                throw new Exception("请输入正确的旧密码");
            }

            member.Paasword = dto.Password;
            return await _repository.UpdateAsync(member);
        }
        /// <summary>
        /// 账户转账
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>

        public async Task<bool> TransferAsync(MemberTransferDto dto)
        {
            var member = await _repository.GetFirstAsync(x => x.Id == dto.MemberId);
            if (member == null)
            {
                throw new Exception("会员错误");
            }

            // The amount moved is the sender's whole current balance, read before either bill is
            // written.
            var balance = await GetMemberBalanceAsync(member.Id);
            //生成该用户的转账记录
            //生成该被转账用户账单记录
            var list = new List<MemberBill> { 
                new MemberBill() {
                    // Two bills with the same amount are inserted in one call: AgentAmount is
                    // subtracted from the sender and AmountGift is added to the receiver. A sender
                    // holding 50 drops to 0 and the receiver gains 50.
                    BillNo = Utils.GetRandomOrderNoString(8, ""),
                    Amount = balance,
                    CreationTime = DateTime.Now,
                    MemberId = member.Id,
                    MemberBillType = (int)MemberBillTypeEnum.AgentAmount
                },
                new MemberBill() {
                    BillNo = Utils.GetRandomOrderNoString(8, ""),
                    Amount = balance,
                    CreationTime = DateTime.Now,
                    MemberId = dto.ToMemberId,
                    MemberBillType = (int)MemberBillTypeEnum.AmountGift
                },
            };
            return await _memberBillRepository.InsertRangeAsync(list);
        }

        /// <summary>
        /// 账单撤销
        /// </summary>
        /// <param name="billId"></param>
        /// <returns></returns>
        public async Task<bool>RevocationAsync(Guid billId)
        {
            var bill = await _memberBillRepository.GetFirstAsync(x => x.Id == billId);
            // Only the type changes to 5, and the bill stays stored with its amount, so its effect
            // on balances depends on whether the balance methods sum type 5.
            bill.MemberBillType = 5;
            return await _memberBillRepository.UpdateAsync(bill);
        }

        /// <summary>
        /// 会员账单退款
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<bool>RefundAsync(MemberRefundDto dto)
        {
            var member = await _repository.GetFirstAsync(x => x.Id == dto.MemberId);
            if (member == null)
            {
                throw new Exception("会员错误");
            }

            // The refund bill carries the member's full balance, and since type 6 is subtracted,
            // the balance reads 0 afterwards.
            var balance = await GetMemberBalanceAsync(member.Id);

            var bill = new MemberBill()
            {
                BillNo = Utils.GetRandomOrderNoString(8, ""),
                Amount = balance,
                CreationTime = DateTime.Now,
                MemberId = member.Id,
                MemberBillType = 6
            };

            return await _memberBillRepository.InsertAsync(bill);
        }

        /// <summary>
        /// 订单支付余额退款：记一笔负的消费，余额加回
        /// </summary>
        public async Task<bool> OrderRefundAsync(MemberOrderRefundDto dto)
        {
            // A negative AmountSpread lowers the spend total. Refunding 15 makes the amount -15,
            // so the spend sum drops by 15 and the balance rises by 15.
            return await CreateAsync(new CreateMemberBillDto { MemberId = dto.MemberId, MemberBillType = (int)MemberBillTypeEnum.AmountSpread, Amount = -dto.Amount, Remark = dto.OrderNo }) != null;
        }

        /// <summary>
        /// 会员充值撤销：按账单号找到充值账单后撤销
        /// </summary>
        public async Task<bool> OrderRevocationAsync(MemberRevocationRechargeDto dto)
        {
            var bill = await _memberBillRepository.GetFirstAsync(x => x.BillNo == dto.BillNo);
            // When no bill matches, bill?.MemberBillType is null, which is never equal to
            // RechargeIn, so a missing bill and a non-recharge bill both throw.
            if (bill?.MemberBillType != (int)MemberBillTypeEnum.RechargeIn) throw new Exception("充值账单不存在");
            return await RevocationAsync(bill.Id);
        }
        /// <summary>
        /// 根据多个会员id获取余额
        /// </summary>
        /// <param name="memberIds"></param>
        /// <returns></returns>
        public async Task<Dictionary<Guid,decimal>> GetMemberBalanceAsync(List<Guid>memberIds)
        {
            // All bills for every requested member come from one query and are grouped in memory.
            var bills = await _memberBillRepository.GetListAsync(x => memberIds.Contains(x.MemberId));
            var resDic = new Dictionary<Guid, decimal>();
            // With no bills at all the dictionary comes back empty, but once any bill exists every
            // requested id gets an entry, 0 for members without bills.
            if(!bills.Any())
            {
                return resDic;
            }

            foreach (var item in memberIds)
            {
                var rechargeAmount = bills.Where(x => x.MemberBillType == (int)MemberBillTypeEnum.RechargeIn).Where(x => x.MemberId == item).Sum(x => x.Amount);//充值
                var consumerAmount = bills.Where(x => x.MemberBillType == (int)MemberBillTypeEnum.AmountSpread).Where(x =>x.MemberId==item).Sum(x => x.Amount); //消费
                var transferInAmount = bills.Where(x => x.MemberBillType == (int)MemberBillTypeEnum.AmountGift).Where(x => x.MemberId == item).Sum(x => x.Amount);//转入金额
                var transferOutAmount = bills.Where(x => x.MemberBillType == (int)MemberBillTypeEnum.AgentAmount).Where(x => x.MemberId == item).Sum(x => x.Amount);//转出金额
                var refundAmount = bills.Where(x => x.MemberBillType == 6).Where(x => x.MemberId == item).Sum(x => x.Amount);//退款金额
                // For example, recharges 100 and gift-in 20 minus spends 30, transfer-out 10 and
                // refunds 0 give 80. A repeated id just overwrites its entry with the same value.
                resDic[item] = (rechargeAmount + transferInAmount) - (consumerAmount + transferOutAmount + refundAmount);
            }

            return resDic;
        }

        /// <summary>
        /// 根据会员id获取余额
        /// </summary>
        /// <param name="memberId"></param>
        /// <returns></returns>
        public async Task<decimal> GetMemberBalanceAsync(Guid memberId)
        {
            // A member with no bills gets 0, because each Sum over an empty sequence is 0.
            var bills = await _memberBillRepository.GetListAsync(x => x.MemberId == memberId);
            var rechargeAmount = bills.Where(x => x.MemberBillType == (int)MemberBillTypeEnum.RechargeIn).Sum(x => x.Amount);
            var consumerAmount = bills.Where(x => x.MemberBillType == (int)MemberBillTypeEnum.AmountSpread).Sum(x => x.Amount); //消费
            var transferInAmount = bills.Where(x => x.MemberBillType == (int)MemberBillTypeEnum.AmountGift).Sum(x => x.Amount);//转入金额
            var transferOutAmount = bills.Where(x => x.MemberBillType == (int)MemberBillTypeEnum.AgentAmount).Sum(x => x.Amount);//转出金额
            var refundAmount = bills.Where(x => x.MemberBillType == 6).Sum(x => x.Amount);//退款金额
            return (rechargeAmount + transferInAmount) - (consumerAmount + transferOutAmount + refundAmount);
        }

    }
}
