/*
 * Lists, totals, shows, invoices, refunds and re-settles orders of the current tenant
 * (YtSession.TenantId). Reads start from the order repository and are filled in from the dish,
 * dining-table, operation and group-coupon repositories, then mapped to DTOs with the Map
 * extension. A refund passes tenant, status, amount and shift checks and cancels verified group
 * coupons through the tuangou service. It then calls the payment API for aggregated payments or
 * the member bill service for member payments before saving the new status. ReturnAccountAsync
 * builds on RefundOrderAsync, reopening the order and freezing its dining table.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AutoMapper;
using Common;
using Common.Enums;
using Common.ServiceApi;
using Common.ServiceApi.RequestModel;
using Entitys;
using Repository;
using Services.Dto.OrderManage;
using Services.Dto.OrderOperation;
using Services.Dto.OrderGroupCoupon;
using Services.Dto.Orders;
using Services.Dto.Payment;
using Services.Dto;
using Services.Interfaces;
using SqlSugar;
using System;

namespace Services
{
    /// <summary>
    /// Holds only injected collaborators and keeps no per-call state, so each public method starts
    /// from a fresh read of the order data.
    /// </summary>
    public class OrderManageService : IOrderManageService
    {
        /// <summary>
        /// GetInfoById on this repository is called with an order number, so single-order lookups
        /// in this class are keyed by OrderNo.
        /// </summary>
        private readonly OrderInfoRepository _repository;
        private readonly DiningTableRepository _diningTableRepository;
        private readonly OrderOperationRepository _orderOperationRepository;
        private readonly OrderDishesRepository _orderDishesRepository;
        private readonly OrderGroupCouponRepository _orderGroupCouponRepository;
        private readonly IOrderService _orderService;
        private readonly PaymentApi _paymentApi;
        private readonly IMemberBillService _memberBillService;
        private readonly IWorkingRecordService _workingRecordService;
        private readonly IDiningTableService _diningTableService;
        private readonly ITuanGouService _tuangouService;
        public OrderManageService(OrderInfoRepository repository, OrderOperationRepository orderOperationRepository, IOrderService orderService, DiningTableRepository diningTableRepository,
            OrderGroupCouponRepository orderGroupCouponRepository, PaymentApi paymentApi, IMemberBillService memberBillService, IWorkingRecordService workingRecordService,
            IDiningTableService diningTableService, OrderDishesRepository orderDishesRepository, ITuanGouService tuangouService)
        {
            this._repository = repository;
            this._orderOperationRepository = orderOperationRepository;
            this._orderService = orderService;
            this._diningTableRepository = diningTableRepository;
            this._paymentApi = paymentApi;
            this._memberBillService = memberBillService;
            this._workingRecordService = workingRecordService;
            this._diningTableService = diningTableService;
            this._orderDishesRepository = orderDishesRepository;
            this._orderGroupCouponRepository = orderGroupCouponRepository;
            this._tuangouService = tuangouService;
        }
        /// <summary>
        /// 订单管理信息
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<List<OrderManageInfoDto>> GetListAsync(OrderRequestDto dto)
        {
            try
            {
                // The page query keeps foreground orders and custom-placed orders with IsPurchase
                // set, and excludes cancelled and still-ordering ones. Each WhereIF applies only
                // when its condition is true, so an empty keyword or a missing date bound drops
                // that filter. DateType None filters on PaidDate, as SettleTime does. Paging
                // happens here, before orders without dishes are removed below, so a page can hold
                // fewer than PageSize rows.
                var result = await _repository.AsQueryable()
                .Includes(x => x.DiningTable)  // 确保加载 DiningTable
                .Where(x => x.TenantId == YtSession.TenantId)
                .Where(x => (x.OrderType == OrderType.Foreground || (x.OrderType == OrderType.CustomPlaceAnOrder && x.IsPurchase == true)) && x.Status != OrderStatus.Cancelled && x.Status != OrderStatus.Ordering)
                .WhereIF(dto != null && dto.Status > 0, x => x.Status == dto.Status)
                .WhereIF(dto.KeywordType == OrderKeywordType.OrderNo && !string.IsNullOrWhiteSpace(dto?.Keyword), x => x.OrderNo.Contains(dto.Keyword) || x.DiningTable.Name.Contains(dto.Keyword))
                .WhereIF(dto.KeywordType == OrderKeywordType.Remark && !string.IsNullOrWhiteSpace(dto?.Keyword), x => x.Remark.Contains(dto.Keyword))
                .WhereIF(dto.KeywordType == OrderKeywordType.Serial && !string.IsNullOrWhiteSpace(dto?.Keyword), x => x.SerialNumber == dto.Keyword)
                .WhereIF(dto.KeywordType == OrderKeywordType.DiningTable && !string.IsNullOrWhiteSpace(dto?.Keyword), x => x.DiningTable.Name.Contains(dto.Keyword))
                .WhereIF(dto.Source != 0, x => x.Source == dto.Source)
                .WhereIF(dto.DateType == OrderDateType.CreateTime && dto.StartDate != null && dto.EndDate != null, x => x.CreationTime >= dto.StartDate && x.CreationTime <= dto.EndDate)
                .WhereIF(dto.DateType == OrderDateType.SettleTime && dto.StartDate != null && dto.EndDate != null, x => x.PaidDate >= dto.StartDate && x.PaidDate <= dto.EndDate)
                .WhereIF(dto.DateType == OrderDateType.None && dto.StartDate != null && dto.EndDate != null, x => x.PaidDate >= dto.StartDate && x.PaidDate <= dto.EndDate)
                .WhereIF(dto.UserId != null, x => x.CreatorId == dto.UserId || x.CashierEmployeeId == dto.UserId)
                .OrderByDescending(x => x.CreationTime)
                .ToPageListAsync(dto.PageIndex, dto.PageSize);

                // One batched query loads the dishes of every order on the page, and they are
                // attached in memory instead of querying once per order.
                var info = await _orderDishesRepository.GetListAsync(x => result.Select(r => r.Id).Contains(x.OrderId));
                foreach (var item in result)
                {
                    item.Dishes = info.Where(x => x.OrderId == item.Id).ToList();
                }
                // Orders with no dish rows are removed from the page here.
                result = result.Where(x => x.Dishes.Any()).ToList();
                var list = result.Map<List<OrderManageInfoDto>>();

                // Tables and group coupons for the whole page are fetched once, then matched per
                // order in the loop below.
                var diningTable = await _diningTableRepository.GetListAsync(x => result.Select(o => o.DiningTableId).Contains(x.Id));
                var groupCoupon = await _orderGroupCouponRepository.GetListAsync(x => result.Select(r => r.OrderNo).Contains(x.OrderNo));

                foreach (var item in list)
                {
                    // All three amounts get the same total, computed from the mapped dishes before
                    // GetOrderDishesGroupAsync replaces the dish list further down.
                    item.DishesTotalAmount = this.CalculateTotalAmount(item.Dishes);
                    item.BillAmount = this.CalculateTotalAmount(item.Dishes);
                    item.NeedPaidAmount = this.CalculateTotalAmount(item.Dishes);


                    // Operation records are fetched one order at a time inside the loop.
                    var orderOperation = await _orderOperationRepository.GetListAsync(x => x.OrderNo == item.OrderNo);
                    item.OrderOperation = orderOperation.Map<List<OrderOperationDto>>();

                    // 补充订单明细菜品信息
                    item.Dishes = await _orderService.GetOrderDishesGroupAsync(item.OrderNo);
                    // DiningTableName stays null when the order's table id has no matching table
                    // row.
                    item.DiningTableName = diningTable.FirstOrDefault(x => x.Id == item.DiningTableId)?.Name;
                    // The shown paid amount adds member payments, e.g. 30 paid plus 20 member-paid
                    // is shown as 50.
                    item.PaidAmount = item.PaidAmount + item.MemberPaidAmount;
                    // Sum of DishesPrice over this order's coupons, which is 0 when the order has
                    // none.
                    item.GroupCouponsAmount = groupCoupon.Where(x => x.OrderNo == item.OrderNo).Sum(x => x.DishesPrice);
                }
                return list;
            }
            catch (Exception ex)
            {
                // A failure is passed on, so callers can tell an error apart from having no orders.
                throw;
            }
        }

        // 计算订单总金额
        private decimal CalculateTotalAmount(List<OrderDishesDto> dishes)
        {
            // Each dish is priced as base price plus practices and processing prices, then
            // discounted, then multiplied by weight if weighed, and the per-dish prices are added
            // up.
            var totalAmounts = new List<decimal>();
            foreach (var dish in dishes)
            {
                var price = (dish.DishesPrice + dish.DishesPracticesPrice + dish.DishesProcessingPrice);
                // DiscountType 1 treats DiscountValue as a percentage to keep, 2 subtracts it as a
                // fixed amount, and any other type leaves the price unchanged. Example: 20+3+2=25,
                // type 1 with value 80 gives 25*0.8=20, and type 2 with value 5 gives 20.
                var discountPrice = dish.DiscountType == 1 ? price * (dish.DiscountValue / 100) : dish.DiscountType == 2 ? price - dish.DiscountValue : price;

                if (dish.IsWeigh)
                {
                    // A weighed dish with no weight keeps its unweighted price. Example: 20 at
                    // weight 1.5 becomes 30.
                    if (dish.Weight != null)
                    {
                        discountPrice = discountPrice * (decimal)dish.Weight;
                    }
                }
                totalAmounts.Add(discountPrice);
            }
            // An empty dish list sums to 0.
            return totalAmounts.Sum();
        }

        /// <summary>
        /// 按日期获取订单数据统计
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<OrderDataStatisticsDto> OrderDataStatisticsAsync(OrderRequestDto dto)
        {

            // Unlike the list query, this reads all matching orders without paging and without the
            // order-type or status exclusions. The keyword must equal OrderNo or Remark exactly,
            // and the date range is applied to CreationTime.
            var result = await _repository.AsQueryable()
                .Where(x => x.TenantId == YtSession.TenantId)
                .WhereIF(dto != null && dto.Status > 0, x => x.Status == dto.Status)
                .WhereIF(!string.IsNullOrWhiteSpace(dto?.Keyword), x => x.OrderNo == dto.Keyword || x.Remark == dto.Keyword)
                .WhereIF(dto?.StartDate != null && dto?.EndDate != null, x => x.CreationTime >= dto.StartDate && x.CreationTime <= dto.EndDate)
                .WhereIF(dto.UserId != null, x => x.CreatorId == dto.UserId || x.CashierEmployeeId == dto.UserId)
                .ToListAsync();

            // Dishes are attached in one batch so that orders without dishes can be dropped before
            // counting.
            var info = await _orderDishesRepository.GetListAsync(x => result.Select(r => r.Id).Contains(x.OrderId));
            foreach (var item in result)
            {
                item.Dishes = info.Where(x => x.OrderId == item.Id).ToList();
            }
            result = result.Where(x => x.Dishes.Any()).ToList();

            // TotalNeedPaidAmount sums raw DishesPrice only, without the practices, processing,
            // discount and weight terms used by CalculateTotalAmount, so it can differ from the
            // list's NeedPaidAmount.
            return new OrderDataStatisticsDto
            {
                TotalOrderCount = result.Count,
                TotalPaidAmount = result.Sum(x => x.PaidAmount), //实收金额
                TotalNeedPaidAmount = result.Sum(x => x.Dishes.Sum(d => d.DishesPrice)), //应收金额
            };
        }


        /// <summary>
        /// 订单管理详情
        /// </summary>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        public async Task<OrderManageDetailDto> GetAsync(string orderNo)
        {
            // The tenant condition keeps an order number from another tenant from being returned.
            var result = await _repository.AsQueryable()
                .Includes(x => x.Dishes)
                .FirstAsync(x => x.OrderNo == orderNo && x.TenantId == YtSession.TenantId);
            var res = result.Map<OrderManageDetailDto>();

            // 补充订单操作记录
            var orderOperation = await _orderOperationRepository.GetListAsync(x => x.OrderNo == orderNo);
            res.OrderOperation = orderOperation.Map<List<OrderOperationDto>>();

            // 补充订单团购券信息
            var orderGroupCoupon = await GetOrderGroupCouponList(orderNo);
            // GroupCoupons and GroupCouponsAmount are set only when coupons exist; otherwise they
            // keep the values the mapping produced.
            if (orderGroupCoupon.Any())
            {
                res.GroupCoupons = orderGroupCoupon;
                res.GroupCouponsAmount = orderGroupCoupon.Sum(x => x.DishesPrice);
            }
            return res;
        }

        /// <summary>
        /// 设置是否开具发票
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<bool> SetInvoiceStatusAsync(OrderInvoiceDto dto)
        {
            // Only paid orders of the current tenant can change invoice state.
            var order = await _repository.GetInfoById(dto.OrderNo);
            if (order == null || order.TenantId != YtSession.TenantId)
            {
                throw new CustomException("订单不存在！");
            }

            if (order.Status != Common.Enums.OrderStatus.Paid)
            {
                throw new CustomException("还未结算,请先结算后再操作！");
            }
            order.InvoiceStatus = dto.InvoiceStatus;
            order.InvoiceType = dto.InvoiceType;
            // InvoiceDate is stamped with local time when the flag is turned on and cleared when
            // it is turned off, so after this call the date matches the flag.
            if (dto.InvoiceStatus)
            {
                order.InvoiceDate = DateTime.Now;
            }
            else
            {
                order.InvoiceDate = null;
            }
            return await _repository.UpdateAsync(order);
        }
        /// <summary>
        /// 订单反结账
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<bool> ReturnAccountAsync(ResettleDto dto)
        {
            // Re-settling reverses a paid order through RefundOrderAsync, so every check in that
            // method also applies here, including the open-shift and same-day aggregated-payment
            // rules.
            var order = await _repository.GetInfoById(dto.OrderNo);
            if (order == null || order.TenantId != YtSession.TenantId)
            {
                throw new CustomException("订单不存在！");
            }

            var orderGroupCoupon = await GetOrderGroupCouponList(dto.OrderNo);
            if (orderGroupCoupon.Any())
            {
                // A failed coupon cancellation throws before any refund or status change is made.
                var res = await _tuangouService.BatchCancelVerifyAsync(new TuanGouCancelVerifyRequestDto() { OrderNo = dto.OrderNo });
                if (!res)
                {
                    throw new CustomException("券撤销失败,请确认是否超过1小时。");
                }
            }

            // Coupons were cancelled just above, and RefundOrderAsync runs the same coupon check
            // again. It is called with isResettle true, so it writes Ordering with the paid
            // amounts cleared and the refund recorded; the order is read again after it.
            var isRefunded = await RefundOrderAsync(new RefundOrderDto() { OrderNo = dto.OrderNo, RefundReason = "操作反结账" }, true);
            if (isRefunded)
            {
                // Writing back the copy read before the refund would restore the old paid amounts.
                order = await _repository.GetInfoById(dto.OrderNo);
                // Refund has already succeeded at this point, so the order is moved back to
                // Ordering and marked as re-settled. This lets it be paid again.
                order.Status = Common.Enums.OrderStatus.Ordering;
                order.IsResettle = true;
                await _repository.UpdateAsync(order);

                // Needs the order to have a DiningTableId, because Value is read without a check;
                // the table is set to TableFrozen.
                await _diningTableService.SetTableStatusAsync(order.DiningTableId.Value, Common.Enums.DiningTableStatus.TableFrozen);
                return true;
            }
            return false;
        }
        /// <summary>
        /// 订单退款
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<bool> RefundOrderAsync(RefundOrderDto dto, bool isResettle = false)
        {
            // The order must exist for the current tenant and be Paid. A second refund of the same
            // order is therefore rejected, because the first refund moves it out of Paid.
            var order = await _repository.GetInfoById(dto.OrderNo);
            if (order == null || order.TenantId != YtSession.TenantId)
            {
                throw new CustomException("订单不存在！");
            }

            if (order.Status != Common.Enums.OrderStatus.Paid)
            {
                throw new CustomException("还未结算,无需操作！");
            }

            // A CustomRefundAmount of 0 or less means a full refund of PaidAmount, and an amount
            // above PaidAmount is rejected. Example: PaidAmount 100 with custom 30 refunds 30, and
            // custom 0 refunds 100.
            if (dto.CustomRefundAmount > order.PaidAmount)
            {
                throw new CustomException("退款金额超过实际支付金额，请确认后操作！");
            }
            decimal refundAmount = order.PaidAmount;
            if (dto.CustomRefundAmount > 0)
            {
                refundAmount = dto.CustomRefundAmount;
            }

            //班次校验
            var work = await _workingRecordService.GetWorkingRecord(YtSession.Id);
            if (work == null)
            {
                throw new CustomException("尚未开班无法操作");
            }
            if (work != null)
            {
                if (order.PaidDate < work?.StartDate)
                {
                    throw new CustomException("非当前班次收款，无法操作！");
                }
            }

            //团购券校验
            var orderGroupCoupon = await GetOrderGroupCouponList(dto.OrderNo);
            // Coupons are cancelled before any money moves, so a failed cancellation throws with
            // nothing refunded or saved.
            if (orderGroupCoupon.Any())
            {
                var res = await _tuangouService.BatchCancelVerifyAsync(new TuanGouCancelVerifyRequestDto() { OrderNo = dto.OrderNo });
                if (!res)
                {
                    throw new CustomException("券撤销失败,请确认是否超过1小时。");
                }
            }

            // Aggregated payments can be refunded only on the same local calendar day as PaidDate,
            // and they are refunded through the payment API with the order's TransactionNo.
            if (order.PayMethod == (int)PayMethodType.Polymerization)
            {
                if (order.PaidDate.HasValue && order.PaidDate.Value.Date != DateTime.Now.Date)
                {
                    throw new CustomException("聚合支付收款订单无法跨日退款");
                }
                var requestData = new RefundOrderRequestModel()
                {
                    RefundAmount = refundAmount.ToString(),//退款金额
                    OrderNo = order.OrderNo,
                    RefundReason = dto.RefundReason,
                    TransactionNo = order.TransactionNo,
                    TenantId = order.TenantId
                };

                var result = await _paymentApi.RefundOrderAsync(requestData);
                // Success needs both code 200 and a refund response status of "success". Otherwise
                // the gateway's status_msg, or an empty message, is thrown and the order is not
                // updated.
                if (result.code != 200)
                {
                    throw new CustomException("退款失败!");
                }
                if (result.data.rsy_online_trade_refund_response.status != "success")
                {
                    throw new CustomException(result.data.rsy_online_trade_refund_response.status_msg ?? "");
                }
            }

            // For member payments the refund amount is replaced by MemberPaidAmount, ignoring
            // CustomRefundAmount, and the saved RefundAmount follows it. MemberId is cast from a
            // nullable Guid, so a member order must carry one.
            if (order.PayMethod == (int)PayMethodType.Member) //会员退款
            {
                refundAmount = order.MemberPaidAmount;
                await _memberBillService.OrderRefundAsync(new MemberOrderRefundDto()
                {
                    Amount = refundAmount,
                    MemberId = (Guid)order.MemberId,
                    OrderNo = order.OrderNo,
                });
            }

            // Status is set to Returned by default. Re-settle mode instead reopens the order as
            // Ordering and zeroes every paid field.
            order.Status = OrderStatus.Returned;
            if (isResettle)
            {
                order.Status = OrderStatus.Ordering;
                order.IsResettle = isResettle;
                order.PaidAmount = 0;
                order.JuhePaidAmount = 0;
                order.CashPaidAmount = 0;
                order.MemberPaidAmount = 0;
            }
            order.RefundAmount = refundAmount;
            // IsSync is cleared on every refund and re-settle before the order is saved.
            order.IsSync = false;
            await _repository.UpdateAsync(order);

            return true;
        }

        /// <summary>
        /// 根据订单编号获取订单团购券信息
        /// </summary>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        private async Task<List<OrderGroupCouponDto>> GetOrderGroupCouponList(string orderNo)
        {
            // Coupons are matched by order number; an order with no coupons gives an empty list,
            // which callers test with Any().
            var info = await _orderGroupCouponRepository.GetListAsync(x => x.OrderNo == orderNo);
            return info.Map<List<OrderGroupCouponDto>>();
        }
    }
}
