/*
 * Manages a cashier's shift: opening a shift record, reporting on the open shift, closing it with
 * a statement, listing past shifts, changing petty cash, and publishing unsynced records to a
 * message queue. Most entry points first load the current user's open record (EndDate null)
 * through GetWorkingRecord and reject the call when that record's presence doesn't fit the action.
 * Closing a shift calls Statement, which combines orders, payment methods, group coupons and
 * member figures from the member service into a report. That report is stored as JSON on the
 * record before the record is saved and WorkingRecordSync publishes it.
 */
using AutoMapper;
using Common;
using Common.AliAmqp;
using Common.Enums;
using Entitys;
using Newtonsoft.Json;
using NLog;
using Repository;
using Services.Dto;
using Services.Dto.Working;
using Services.Interfaces;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Services
{
    /// <summary>
    /// The user and tenant ids used in every query come from the static YtSession, so results
    /// depend on the session of the caller rather than on method arguments.
    /// </summary>
    public class WorkingRecordService : IWorkingRecordService
    {
        private readonly WorkingRecordRepository _repository;
        private readonly OrderInfoRepository _orderRepository;
        private readonly OrderDishesRepository _orderDishesRepository;
        private readonly MemberServiceApi _memberServiceApi;
        private readonly OrderStashRepository _orderStashRepository;
        private readonly PaymentMethodRepository _paymentMethodRepository;
        private readonly OrderGroupCouponRepository _orderGroupCouponRepository;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// All repositories and the member service API are injected; the class creates no data
        /// sources of its own.
        /// </summary>
        public WorkingRecordService(WorkingRecordRepository repository, OrderInfoRepository orderRepository, OrderDishesRepository orderDishesRepository, MemberServiceApi memberServiceApi, OrderStashRepository orderStashRepository, PaymentMethodRepository paymentMethodRepository, OrderGroupCouponRepository orderGroupCouponRepository)
        {
            _repository = repository;
            _orderRepository = orderRepository;
            _orderDishesRepository = orderDishesRepository;
            _memberServiceApi = memberServiceApi;
            _orderStashRepository = orderStashRepository;
            _paymentMethodRepository = paymentMethodRepository;
            _orderGroupCouponRepository = orderGroupCouponRepository;
        }
        /// <summary>
        /// 开班
        /// </summary>
        /// <returns></returns>
        public async Task<bool> WorkingAsync(WorkingStartDto dto)
        {
            // An open record for this user means a shift is already running, so a second open is
            // refused; through this method a user holds at most one open record at a time.
            var working = await GetWorkingRecord(YtSession<AccountSession>.CurrentUser.Id);
            if (working != null)
            {
                throw new CustomException("已开班，请勿重复操作！");
            }

            // EndDate stays null, which is the marker GetWorkingRecord uses to find the open
            // shift; StartDate becomes the lower bound for the order queries in Statement and
            // WorkingBaseSituationAsync.
            var record = new WorkingRecord()
            {
                Remark = dto.Remark,
                PettyCash = dto.PettyCash,
                WorkingShift = dto.WorkingShift,
                EndDate = null,
                StartDate = DateTime.Now,
                CreationTime = DateTime.Now,
                CreatorId = YtSession<AccountSession>.CurrentUser.Id,
                CreateBy = YtSession<AccountSession>.CurrentUser.RealName,
            };
            // The session flag is set true here and set false again in TransferAsync.
            YtSession<bool>.WorkingStatus = true;
           return await _repository.InsertAsync(record);
        }
        /// <summary>
        /// 交班
        /// </summary>
        /// <returns></returns>
        public async Task<WorkingSituationDto> WorkingBaseSituationAsync()
        {
            // The situation report only makes sense for an open shift, so a missing open record is
            // an error.
            var working = await GetWorkingRecord(YtSession<AccountSession>.CurrentUser.Id);
            if (working is null)
            {
                throw new CustomException("工作情况异常!");
            }

            // TotalNotTransferCount counts open records across the whole tenant, not only this
            // user's, while the settlement count covers this user's paid orders since the shift
            // started.
            return new WorkingSituationDto
            {
                StartTime = working.StartDate,
                TotalNotTransferCount = await GetNotTransferRecordCount(),
                TotalSettlementOrderCount = await GetTotalSettlementOrderCount(working.StartDate)
            };
        }

        /// <summary>
        /// 交班
        /// </summary>
        /// <returns></returns>
        public async Task<bool> TransferAsync(WorkingEndDto dto)
        {
            //判断当前用户是否开班
            var working = await GetWorkingRecord(YtSession<AccountSession>.CurrentUser.Id);
            // Closing needs an open record; without one there is nothing to end.
            if (working is null)
            {
                throw new CustomException("尚未开班，无需交班!");
            }
            //判断是否存在未清空存单
            if (await _orderStashRepository.IsAnyAsync(x => x.CreatorId == YtSession<Guid>.Id ))
            {
                // Any stashed order created by the session user blocks closing. This exception
                // carries the extra code -11, which none of the other exceptions here pass.
                throw new CustomException("您还有未取出的存单，交班前需要清空，请问是否清空?", -11);
            }

            // EndDate and Income are set on the loaded entity in memory only; nothing is stored
            // until UpdateAsync below.
            working.EndDate = DateTime.Now;
            working.LastModificationTime = DateTime.Now;
            working.Income = dto.Income;
            // IsSync false is the flag WorkingRecordSync selects on, so this record is queued for
            // publishing.
            working.IsSync = false;
            YtSession<bool>.WorkingStatus = false;
            // Statement reloads the record by Id from storage, where EndDate is still null because
            // UpdateAsync has not run yet. The report window therefore ends at the current time.
            working.Statement =JsonConvert.SerializeObject(await Statement(working.Id));
            var result =await _repository.UpdateAsync(working);
            // Sync runs after the update so the record just closed, now stored with IsSync false,
            // is among those published.
            await WorkingRecordSync();

            return result;
        }
        /// <summary>
        /// 获取交接班记录
        /// </summary>
        /// <param name="status"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public async Task<List<WorkingTransferRecordDto>> TransferRecordAsync(int status, DateTime? startDate, DateTime? endDate, int pageIndex)
        {
            // status 1 returns open records of any creator in the tenant, with no end-date filter.
            // status 0 returns this user's closed records. Any other value returns closed records
            // of every user in the tenant. Pages hold 10 rows.
            var userId = YtSession<AccountSession>.CurrentUser.Id;
            var data =await _repository.AsQueryable()
                .Where(x=>x.TenantId==YtSession<Guid>.TenantId)
                .WhereIF(status == 1, x => x.EndDate == null) // 获取未交班记录
                .WhereIF(status == 0, x => x.CreatorId == userId)  // 获取当前用户的交班记录
                .WhereIF(startDate.HasValue, x => x.StartDate >= startDate)
                .WhereIF(endDate.HasValue && status != 1, x => x.EndDate <= endDate)
                .WhereIF(status != 1, x=>x.EndDate!=null)
                .OrderByDescending(x => x.StartDate)
                .ToPageListAsync(pageIndex, 10);
            // Mapping goes through the shared MapperUtil configuration; WorkingShift arrives as
            // the raw stored value.
            var result = MapperUtil.GetMapper().Map<List<WorkingRecord>, List<WorkingTransferRecordDto>>(data);
            foreach(var item in result)
            {
                // Only the value "1" gets the 午班 label; every other value, including null, is
                // shown as 晚班.
                item.WorkingShift = item.WorkingShift == "1" ? "午班" : "晚班";
            }
            return result;
        }

        /// <summary>
        /// 交班报表
        /// </summary>
        /// <returns></returns>
        public async Task<WorkingStatementDto> Statement(Guid? id)
        {
            // Without id this is the current user's open shift; with id the record is found by Id
            // alone, whoever created it.
            var working = await GetWorkingRecord(YtSession<AccountSession>.CurrentUser.Id, id);
            if (working is null)
            {
                throw new CustomException("没有找到您的开班记录");
            }

            //获取订单数据
            var model = new WorkingStatementDto();
            //开班时间
            var startDate = working.StartDate;
            //交班时间,未交班，取当前时间
            var endDate = working.EndDate ?? DateTime.Now;
            // The report window is StartDate to EndDate, or to now for a shift that is still open.
            model.StartDate = working.StartDate;
            model.EndDate = endDate;
            model.CreateBy = working.CreateBy;
            // BusinessDate is today's date, not the date the shift started.
            model.BusinessDate = DateTime.Now.ToString("yyyy-MM-dd");
            //获取时间段内已结算订单的订单数据
            var orderList = await _orderRepository.AsQueryable().Includes(x => x.Dishes)
                .Where(x => x.Status == OrderStatus.Paid)
                .Where(x => x.TenantId == YtSession<Guid>.TenantId)
                .Where(x => x.PaidDate >= startDate && x.PaidDate <= endDate)
                .Where(x => x.CreatorId == YtSession<AccountSession>.CurrentUser.Id || x.CashierEmployeeId == YtSession<AccountSession>.CurrentUser.Id)
                .ToListAsync();
            //时间段内开单的全部订单，用于退单与未结算统计
            var shiftOrderList = await _orderRepository.AsQueryable().Includes(x => x.Dishes)
                .Where(x => x.TenantId == YtSession<Guid>.TenantId)
                .Where(x => x.CreationTime >= startDate && x.CreationTime <= endDate)
                .Where(x => x.CreatorId == YtSession<AccountSession>.CurrentUser.Id || x.CashierEmployeeId == YtSession<AccountSession>.CurrentUser.Id)
                .ToListAsync();

            // orderList holds paid orders whose PaidDate falls in the window; shiftOrderList holds
            // orders created in the window in any status. An order created before the shift and
            // paid during it appears only in orderList.
            var dailyList = await BuildDailyList(orderList, shiftOrderList);
            //查询会员订单期间统计数据
            var getDataParams = new
            {
                StartDate = startDate,
                EndDate = endDate,
                EmployeeId = working.CreatorId
            };
            // Member figures are requested for the same window, keyed by the record's creator,
            // from the DataStatistics endpoint.
            var dataStatistics = await _memberServiceApi.GetAsync<MemberDataStatisticsDto, object>("DataStatistics", getDataParams);

            // BuildDailyList returns a single summary entry, so this loop runs once.
            foreach (var item in dailyList)
            {
                item.PettyCash = working.PettyCash;
                // When the member service returns nothing, the summary keeps the order-only
                // figures and the member section from BuildDailyList.
                if (dataStatistics is not null)
                {
                    //现金支付的会员充值金额添加到现金支付的收入统计里
                    foreach (var record in item.IncomeStatement)
                    {
                        // The cash row absorbs cash recharges. Example: a row with 10 orders and
                        // TotalIncome 500, plus 3 cash recharges worth 200, ends with OrderCount
                        // 13, ReChargeCount 3, MemberRecharge 200 and TotalIncome 700.
                        if (record.PayMethod == "现金支付")
                        {
                            record.MemberRecharge = dataStatistics.CashPayIncome;//会员充值
                            record.OrderCount += dataStatistics.CashPayReChargeCount;//单数
                            record.ReChargeCount = dataStatistics.CashPayReChargeCount;//充值订单数
                            record.TotalIncome += dataStatistics.CashPayIncome;//金额

                        }
                        else if (record.PayMethod == "聚合支付")
                        {
                            // The aggregated-payment row absorbs polymerization recharges in the
                            // same way the cash row absorbs cash recharges.
                            record.MemberRecharge = dataStatistics.CashPolyIncome;//会员充值
                            record.OrderCount += dataStatistics.CashPolyReChargeCount;//单数
                            record.ReChargeCount = dataStatistics.CashPolyReChargeCount;//充值订单数
                            record.TotalIncome += dataStatistics.CashPolyIncome;//金额
                        }
                    }
                    //现金充值、开卡、退卡等赋给现金营业统计
                    item.MemberStatement.OpenCardAmount = dataStatistics.OpenCardAmount;//开卡金额
                    // These assignments replace the member figures that BuildMemberStatement put
                    // in the section with the service's values.
                    item.MemberStatement.OpenCardCount = dataStatistics.OpenCardCount;//开卡数量
                    item.MemberStatement.RefundCardCount = dataStatistics.RefundCardCount;//退卡数量
                    item.MemberStatement.RefundCardAmount = dataStatistics.RefundCardAmount;//退卡消费金额
                    item.MemberStatement.DepositCount = dataStatistics.DepositCount;//存单数量
                    item.MemberStatement.DepositAmount = dataStatistics.DepositAmount;//存单金额
                    item.MemberStatement.CashPayIncome = dataStatistics.CashPayIncome;//会员充值-现金支付-金额
                    item.MemberStatement.CashPolyIncome = dataStatistics.CashPolyIncome;//会员充值-聚合支付-金额
                    item.MemberStatement.CashPolyReChargeCount = dataStatistics.CashPolyReChargeCount;//会员充值-聚合支付-笔数
                    item.MemberStatement.CashPayReChargeCount = dataStatistics.CashPayReChargeCount;//会员充值-现金支付-笔数
                    item.MemberStatement.ChangeCardAmount = dataStatistics.ChangeCardAmount;//会员卡兑换-卡内余额
                    item.MemberStatement.ChangeCardCount = dataStatistics.ChangeCardCount;//会员卡兑换-笔数
                    item.MemberStatement.GiveAmount = dataStatistics.GiveAmount;//赠送金额
                    //现金支付加上期间统计的现金营业额
                    item.CashIncome += item.MemberStatement.CashPayIncome;
                    // CashIncome gains only the cash recharge amount, while Income gains both
                    // recharge amounts. Example: Income 1000 with cash recharge 200 and aggregated
                    // recharge 100 becomes 1300, and CashIncome rises by 200.
                    item.Income += item.MemberStatement.CashPayIncome + item.MemberStatement.CashPolyIncome;
                    // Income was summed from PaidAmount only, so member-card payments add their
                    // MemberPaidAmount here.
                    if (item.IncomeStatement.FirstOrDefault(x => x.PayMethod == "会员支付") is not null)
                    {
                        // The addition depends on a member-payment row being present, which
                        // happens only when the payment method list contains the Member type.
                        // Example: Income 1300 with member orders whose MemberPaidAmount totals
                        // 150 becomes 1450.
                        item.Income += orderList.Where(x => x.PayMethod == (int)PayMethodType.Member).Sum(x => x.MemberPaidAmount);
                    }
                }
            }

            // The sales summary and consumption statistics use only the paid orders, not the
            // orders opened during the shift.
            model.DailyStatement = dailyList;
            model.SalesSummary = await BuildSalesSummary(orderList);
            model.ConsumptionStatistics = await BuildConsumptionStatistics(orderList);
            return model;
        }


        /// <summary>
        /// 消费统计
        /// </summary>
        /// <param name="orderList"></param>
        /// <returns></returns>
        private async Task<ConsumptionStatisticsDto> BuildConsumptionStatistics(List<OrderInfo> orderList)
        {
            // BusinessIncomeAmount sums what was actually collected and NotBusinessIncomeAmount
            // sums what was taken from member cards. DineInAmount uses PaidAmount, while
            // TakeOutAmount sums the prices of dishes that were neither returned nor given away.
            // DiscountAmount adds OriginalPrice minus DishesPrice over those same dishes; a dish
            // listed at 30 and sold at 24 adds 6.
            return new ConsumptionStatisticsDto
            {
                BusinessIncomeAmount = orderList.Sum(x => x.PaidAmount), //实收金额
                NotBusinessIncomeAmount = orderList.Sum(x => x.MemberPaidAmount),//会员卡消费金额
                GiveAmount = orderList.Sum(x => x.Dishes.Where(d => d.IsGive).Sum(c => c.DishesPrice)),//赠送菜品消费金额
                DineInAmount = orderList.Where(o => o.OrderType != OrderType.PackUp).Sum(x => x.PaidAmount), //堂食消费金额
                TakeOutAmount = orderList.Where(o => o.OrderType == OrderType.PackUp).Sum(x =>
                     x.Dishes.Where(d => d.IsReturn == false).Where(d => d.IsGive == false).Sum(c => c.DishesPrice)),//打包消费
                DiscountAmount = orderList.Sum(x =>
                    x.Dishes.Where(d => d.IsReturn == false).Where(d => d.IsGive == false).Sum(c => c.OriginalPrice - c.DishesPrice))
            };
        }
        /// <summary>
        /// 菜品销售汇总
        /// </summary>
        /// <param name="orderList"></param>
        /// <returns></returns>
        private async Task<List<SalesSummaryDto>> BuildSalesSummary(List<OrderInfo> orderList)
        {
            // Dish rows are loaded from the repository for the ids in orderList and grouped by
            // dish id and name. Returned rows are left out of Amount and Count, so a dish that was
            // only returned still gets a row with Count 0. Rows are sorted by count, highest
            // first.
            var data = (await _orderDishesRepository.AsQueryable()
                .Where(x => x.TenantId == YtSession<Guid>.TenantId)
                .Where(x => orderList.Select(c => c.Id).Contains(x.OrderId))
                .ToListAsync())
                .GroupBy(x => new
                {
                    x.DishesId,
                    x.DishesName
                })
            .Select(x => new SalesSummaryDto
            {
                DishesName = x.Key.DishesName,
                Amount = x.Where(c => !c.IsReturn).Sum(c =>
                {
                    // The line value is the base price plus practice and processing surcharges;
                    // with DiscountType 1 it is scaled by DiscountValue percent. Example: 20 + 3 +
                    // 2 = 25 at DiscountValue 80 gives 20.
                    return c.DiscountType == 1 ? (c.DishesPrice + c.DishesPracticesPrice + c.DishesProcessingPrice) * c.DiscountValue / 100 : c.DishesPrice + c.DishesPracticesPrice + c.DishesProcessingPrice;
                }),
                Count = x.Count(c => c.IsReturn == false),
            })
            .OrderByDescending(x => x.Count)
            .ToList();

            // An empty result gets one blank entry, so callers always receive at least one row.
            if (!data.Any())
            {
                data.Add(new SalesSummaryDto());
            }
            return data;
        }

        /// <summary>
        /// 修改备用金
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<bool> ModifyPettyCashAsync(ModifyPettyCashDto dto)
        {
            // Petty cash can only be changed on the current user's open shift.
            var model = await GetWorkingRecord(YtSession<AccountSession>.CurrentUser.Id);

            if (model is null)
            {
                throw new CustomException("没有找到您的开班记录");
            }

            model.PettyCash = dto.PettyCash;
            model.LastModificationTime = DateTime.Now;
            return await _repository.UpdateAsync(model);
        }

        #region 私有方法

        /// <summary>
        /// 构建每日报表
        /// </summary>
        /// <returns></returns>
        private async Task<List<WorkingDailyStatementDto>> BuildDailyList(List<OrderInfo> orderList, List<OrderInfo> shiftOrderList)
        {
            // All figures go into one entry labelled 账单汇总 rather than one entry per day.
            var dailyList = new List<WorkingDailyStatementDto>();
            var model = new WorkingDailyStatementDto();
            model.Date = "账单汇总";
            // With no paid orders, the entry is returned with only Date set. In that case the
            // unsettled and cancellation figures from shiftOrderList are not computed.
            if (orderList.Count == 0)
            {
                dailyList.Add(model);
                return dailyList;
            }

            //获取支付方式
            var paymentList = await _paymentMethodRepository.GetListAsync();

            // Income is the PaidAmount total across every payment type; CashIncome keeps only
            // cash-paid orders. Statement later adds member figures to both.
            model.Income = orderList.Sum(x => x.PaidAmount);
            model.CashIncome = orderList.Where(x => x.PayMethod == (int)PayMethodType.Cash).Sum(x => x.PaidAmount);


            // Group coupons are matched to the paid orders by order number, not by order id.
            var groupCoupon = await _orderGroupCouponRepository.GetListAsync(x => orderList.Select(o => o.OrderNo).Contains(x.OrderNo));
            //收入统计
            model.IncomeStatement = BuildIncomeStatementList(orderList, paymentList, groupCoupon);
            //结算单量统计
            model.SettlementOrder = BuildSettlementOrder(orderList);
            //未结算订单统计
            model.NotSettlementOrder = BuildNotSettlementOrder(shiftOrderList);
            //敏感操作统计
            model.SensitivityOperation = BuildSensitivityOperation(shiftOrderList);
            //会员统计
            model.MemberStatement = BuildMemberStatement(orderList.Min(x => x.CreationTime), DateTime.Now);
            //充值统计
            model.DepositStatement = BuildDepositStatement(orderList);
            // The list always holds exactly one entry, either here or from the early return above.
            dailyList.Add(model);
            return dailyList;
        }

        /// <summary>
        /// 构建充值统计数据
        /// </summary>
        /// <param name="todayOrderList"></param>
        /// <returns></returns>
        private DepositStatementDto BuildDepositStatement(IEnumerable<OrderInfo> todayOrderList)
        {
            return new DepositStatementDto()
            {
                ReceiveAmount = 0,
                ConsumptionAmount = 0,
                RefundAmount = 0,
                TransferAmount = 0
            };
        }


        /// <summary>
        /// 构建会员统计
        /// </summary>
        /// <param name="startDate"></param>
        /// <returns></returns>
        private MemberStatementDto BuildMemberStatement(DateTime startDate, DateTime? endDate)
        {
            return new MemberStatementDto
            {
                OpenCardCount = 0,
                OpenCardAmount = 0,
                RefundCardCount = 0,
                RefundCardAmount = 0,
                DepositCount = 0,
                DepositAmount = 0,
                ChangeCardCount = 0,
                ChangeCardAmount = 0,
            };
        }

        /// <summary>
        /// 构建敏感操作
        /// </summary>
        /// <param name="todayOrderList"></param>
        /// <returns></returns>
        private SensitivityOperationDto BuildSensitivityOperation(IEnumerable<OrderInfo> todayOrderList)
        {
            // Cancelled orders created during the shift are valued at the original price of all
            // their dishes; an order with no loaded dishes counts as 0.
            var cancelList = todayOrderList.Where(x => x.Status == OrderStatus.Cancelled);
            var model = new SensitivityOperationDto
            {
                CancelOrderCount = cancelList.Count(),//退单数量
                CancelOrderAmount = cancelList.Sum(x =>//退单金额
                {
                    if (x.Dishes is null)
                    {
                        return 0;
                    }

                    return x.Dishes.Sum(d => d.OriginalPrice);
                }),
            };

            return model;
        }
        /// <summary>
        /// 结算单量
        /// </summary>
        /// <returns></returns>
        private SettlementOrderDto BuildSettlementOrder(IEnumerable<OrderInfo> todayOrderList)
        {
            // Callers pass orders already filtered to Paid status, so this equals the number of
            // orders passed in.
            return new SettlementOrderDto()
            {
                OrderCount = todayOrderList.Count(x => x.Status == OrderStatus.Paid),
            };
        }
        /// <summary>
        /// 构建未结算订单
        /// </summary>
        /// <returns></returns>
        private NotSettlementOrderDto BuildNotSettlementOrder(IEnumerable<OrderInfo> todayOrderList)
        {
            // Orders still in the Ordering state are unsettled; their amount sums the current
            // DishesPrice, and an order with null Dishes adds 0.
            var notSettlementList = todayOrderList.Where(x => x.Status == OrderStatus.Ordering);
            var model = new NotSettlementOrderDto
            {
                OrderCount = notSettlementList.Count(),
                OrderAmount = notSettlementList.Sum(x =>
                {
                    if (x.Dishes is null)
                    {
                        return 0;
                    }

                    return x.Dishes.Sum(d => d.DishesPrice);
                }),
                NotTransferOrderCount = todayOrderList.Count(),
            };
            return model;
        }
        /// <summary>
        /// 构建收入统计
        /// </summary>
        /// <param name="todayOrderList"></param>
        /// <returns></returns>
        private List<IncomeStatementDto> BuildIncomeStatementList(IEnumerable<OrderInfo> todayOrderList, List<PaymentMethod> payMethodList, List<OrderGroupCoupon> orderGroupCouponList)
        {
            // One row is built per payment method, then an optional group-coupon row is appended.
            var list = new List<IncomeStatementDto>();

            //如果没有支付方式，添加默认支付方式
            if (!payMethodList.Any())
            {
                // When no payment methods are configured, three defaults are added to the list the
                // caller passed in, so that list is modified.
                payMethodList.Add(new PaymentMethod()
                {
                    Name = "现金支付",
                    Type = (int)PayMethodType.Cash
                });
                payMethodList.Add(new PaymentMethod()
                {
                    Name = "聚合支付",
                    Type = (int)PayMethodType.Polymerization
                });
                payMethodList.Add(new PaymentMethod()
                {
                    Name = "会员支付",
                    Type = (int)PayMethodType.Member
                });
            }
            foreach (var item in payMethodList)
            {
                // Orders are matched on the numeric Type, so two configured methods sharing a Type
                // would each report the same orders.
                var payMethodOrders = todayOrderList.Where(x => x.PayMethod == item.Type);
                var memberPaidAmount = payMethodOrders?.Sum(x => x.MemberPaidAmount) ?? 0;
                var payModel = new IncomeStatementDto
                {
                    PayMethod = item.Type == (int)PayMethodType.Polymerization ? "聚合支付" : item.Type == (int)PayMethodType.Member ? "会员支付" : item.Type == (int)PayMethodType.Cash ? "现金支付" : item.Name,
                    OrderCount = payMethodOrders.Count(),
                    BusinessIncomeCount = payMethodOrders.Count(),
                    TotalIncome = payMethodOrders?.Sum(x => x.PaidAmount) ?? 0,
                    BusinessIncome = payMethodOrders?.Sum(x => x.PaidAmount) ?? 0,
                    MemberRecharge = 0,//会员充值
                    DebtAmount = 0,//欠款收回
                };

                //如果是会员支付，把积分累加到营业收入上
                if (item.Type == (int)PayMethodType.Member)
                {
                    // For member payments, the card amount is added on top of PaidAmount. Example:
                    // PaidAmount 40 and MemberPaidAmount 60 give TotalIncome and BusinessIncome of
                    // 100.
                    payModel.TotalIncome += memberPaidAmount;
                    payModel.BusinessIncome += memberPaidAmount;
                }
                list.Add(payModel);
            }

            // The coupon row counts distinct order numbers, so two coupons on one order count
            // once. TotalIncome sums coupon dish prices, while BusinessIncome sums the prices
            // actually paid for the coupons.
            if (orderGroupCouponList.Any())
            {
                //抖音核销
                var douyin = new IncomeStatementDto() { PayMethod = "抖音核销" };
                douyin.OrderCount = orderGroupCouponList.GroupBy(x => x.OrderNo).Count();
                douyin.BusinessIncomeCount = orderGroupCouponList.GroupBy(x => x.OrderNo).Count();
                douyin.TotalIncome = orderGroupCouponList.Sum(x => x.DishesPrice);
                douyin.BusinessIncome = orderGroupCouponList?.Sum(x => x.CouponPayPrice) ?? 0;
                list.Add(douyin);
            }

            return list;
        }

        /// <summary>
        /// 获取开班记录
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="id">记录Id</param>
        /// <returns></returns>
        public async Task<WorkingRecord> GetWorkingRecord(Guid userId, Guid? id = null)
        {
            WorkingRecord working = null;

            if (id.HasValue)
            {
                // With an id, the record is taken whether it is open or closed.
                working = await _repository.AsQueryable().FirstAsync(x => x.Id == id);
            }
            else
            {
                // Without an id, the first record of this user with no EndDate is taken; callers
                // treat null as meaning no open shift.
                working = await _repository.AsQueryable().Where(x => x.CreatorId == userId).Where(x => x.EndDate == null)
               .FirstAsync();
            }
            return working;
        }

        /// <summary>
        /// 获取当前开班方式在此期间的单数量（已结算）
        /// </summary>
        /// <returns></returns>
        private async Task<int> GetTotalSettlementOrderCount(DateTime startDate)
        {
            // The count has no upper time bound, so it covers everything paid since the shift
            // start. It matches on YtSession<Guid>.Id rather than CurrentUser.Id.
            return await _orderRepository.CountAsync(x => x.PaidDate >= startDate
            && x.Status == OrderStatus.Paid
            && x.TenantId == YtSession<Guid>.TenantId
            && (x.CreatorId == YtSession<Guid>.Id || x.CashierEmployeeId == YtSession<Guid>.Id));
        }

        /// <summary>
        /// 获取未交班记录数量
        /// </summary>
        /// <returns></returns>
        private async Task<int> GetNotTransferRecordCount()
        {
            // The count spans every user in the tenant and includes only records still open.
            return await _repository.CountAsync(x => x.EndDate == null && x.TenantId == YtSession<Guid>.TenantId);
        }
        /// <summary>
        /// 交班记录数据同步
        /// </summary>
        /// <returns></returns>
        public async Task WorkingRecordSync()
        {
            try
            {
                // The method waits 300 ms before reading any records.
                await Task.Delay(300);
                // With no tenant in the session, nothing is published.
                if (YtSession<Guid>.TenantId == Guid.Empty)
                {
                    return;
                }
                // Every record not marked as synced is selected, including those with a null flag,
                // not just the one that was closed.
                var data = await _repository.GetListAsync(x => x.IsSync == null || x.IsSync != true);
                if (data.Any())
                {
                    // Records are sent as a batch wrapped in SyncModel with Type 5.
                    var syncModel = new SyncModel<List<WorkingRecord>>()
                    {
                        Type = 5,
                        Data = data
                    };

                    var flag = AliAmqpHelper.Publish(syncModel, routingKey: "msg.workingRecordData.prod");

                    // Records are marked synced only when Publish returns true; otherwise they
                    // keep their flag and are picked up again on the next call.
                    if (flag)
                    {
                        foreach (var item in data)
                        {
                            item.IsSync = true;
                        }
                        await _repository.UpdateRangeAsync(data);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so TransferAsync still returns its update
                // result when publishing fails.
                _logger.Error("WorkingRecordServiceSync error");
                _logger.Error(ex.Message);
            }
        }
        #endregion

    }
}
