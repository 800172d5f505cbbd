/*
 * Runs a restaurant order through its life on one tenant: opening an order on a dining table, or
 * on a per-tenant placeholder table for quick orders, adding, moving, returning and discounting
 * dishes, applying member pricing, settling payment, taking in orders synced from other devices,
 * and printing tickets. Most changes load the order, require status Ordering, change the order and
 * its OrderDishes rows, then save. The same flow moves the table through TableOccupancy,
 * TableFrozen, Settlement and TableIdle through the dining table service. Tickets go out through
 * the custom print service or, for kitchen and front-desk printers, as template jobs sent to a
 * local print client. Clients are told about changes through ClientNotifyHelper, mostly only when
 * the session device type is Client.
 */
using AutoMapper;
using Common;
using Common.Enums;
using Entitys;
using Repositorys;
using Repository;
using Services.Dto;
using Services.Dto.CustomPrint;
using Services.Dto.Dishes;
using Services.Dto.DiningTable;
using Services.Dto.OrderGroupCoupon;
using Services.Dto.Orders;
using Services.Dto.SystemSetting;
using Services.Interfaces;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Services
{
    /// <summary>
    /// Each OrderDishes row stands for one unit of a dish, so quantities are row counts and
    /// OrderDishesGroup ties rows of the same line together. Grouping, Take(Count) and CheckCount
    /// all depend on this.
    /// </summary>
    public class OrderService : IOrderService
    {
        private readonly OrderInfoRepository _repository;
        private readonly OrderDishesRepository _orderDishesRepository;
        private readonly OrderGroupCouponRepository _orderGroupCouponRepository;
        private readonly IDiningTableService _diningTableService;
        private readonly IOrderOperationService _orderOperationService;
        /// <summary>
        /// Used only by NormalSettlementAsync, to move the member-paid part of a bill out of the
        /// member's account.
        /// </summary>
        private readonly MemberServiceApi _memberServiceApi;
        private readonly DishesRepository _dishesRepository;
        private readonly IDishesService _dishesService;
        private readonly IPrintDevicePurposeTacticsService _printDevicePurposeTacticsService;
        /// <summary>
        /// Read only by GetSerialNumberV2, for the SerialMin and SerialMax settings.
        /// </summary>
        private readonly ISystemSettingService _systemSettingService;
        private readonly ICustomPrintService _customPrintService;

        public OrderService(OrderInfoRepository repository, OrderDishesRepository orderDishesRepository,
            IDiningTableService diningTableService, IOrderOperationService orderOperationService,
            MemberServiceApi memberServiceApi, DishesRepository dishesRepository, IDishesService dishesService,
            IPrintDevicePurposeTacticsService printDevicePurposeTacticsService,
            ISystemSettingService systemSettingService, ICustomPrintService customPrintService,
            OrderGroupCouponRepository orderGroupCouponRepository)
        {
            _orderDishesRepository = orderDishesRepository;
            _repository = repository;
            _diningTableService = diningTableService;
            _orderOperationService = orderOperationService;
            _memberServiceApi = memberServiceApi;
            _dishesRepository = dishesRepository;
            _dishesService = dishesService;
            _printDevicePurposeTacticsService = printDevicePurposeTacticsService;
            _systemSettingService = systemSettingService;
            _customPrintService = customPrintService;
            _orderGroupCouponRepository = orderGroupCouponRepository;
        }

        /// <summary>
        /// 订单提交
        /// </summary>
        public async Task<string> SubmitAsync(SubmitOrderDto dto)
        {
            // A table may hold only one order in Ordering status. If one already exists, the table
            // is frozen, a notify with an empty order number is sent and the call throws. No new
            // order is created in that case.
            if (await _repository.IsAnyAsync(x => x.DiningTableId == dto.DiningTableId && x.Status == OrderStatus.Ordering))
            {
                await _diningTableService.SetTableStatusAsync(dto.DiningTableId, DiningTableStatus.TableFrozen);
                await ClientNotifyHelper.SendOrderNotifyAsync("");
                throw new CustomException("检测到有未结算的订单，请先完成结算或撤单！");
            }
            // SerialNumber comes from GetSerialNumber with the default Foreground type. It counts
            // today's Foreground orders for the tenant and pads the count to four digits.
            var entity = new OrderInfo()
            {
                OrderNo = Utils.GetRandomOrderNoString(12,"OD"),
                Id = Guid.NewGuid(),
                DiningTableId = dto.DiningTableId,
                MemberId = dto.MemberId,
                Status = OrderStatus.Ordering,
                Remark = dto.Remark,
                OrderType = OrderType.Foreground,
                ActualNumberDiners = dto.ActualNumberDiners,
                CreationTime = DateTime.Now,
                SerialNumber = await GetSerialNumber(),
                Source = OrderSourceType.Physics,
                MemberName = dto.MemberName,
                IsSync = false,
                IsPurchase = false
            };
            var res = await _repository.InsertAsync(entity);
            // The table is marked occupied, the operation log entry is written and the client is
            // notified only if the insert succeeded. The order number is returned either way.
            if (res)
            {
                await _diningTableService.SetTableStatusAsync(dto.DiningTableId, DiningTableStatus.TableOccupancy);
                await _orderOperationService.WriteAsync(entity.OrderNo, OrderOperationType.Start, "开台");
                if (YtSession<int>.DeviceType == DeviceType.Client)
                {
                    await ClientNotifyHelper.SendOrderNotifyAsync(entity.OrderNo);
                }
            }
            return entity.OrderNo;
        }

        /// <summary>
        /// 快餐订单提交
        /// </summary>
        public async Task<QuickOrderResultDto> SubmitQuickAsync()
        {
            // The tenant id doubles as the dining table id, so each tenant has one placeholder
            // table that holds its quick orders.
            var diningTableId = YtSession<Guid>.TenantId;
            //如果桌台没有先绑定桌台
            if (await _diningTableService.GetInfoAsync(diningTableId) == null)
            {
                // The placeholder table is created on first use, with an empty area id and blank
                // name, so later table lookups and status changes for this id find a row.
                await _diningTableService.CreateTableAsync(new Dto.DiningTable.DiningTableCreateDto()
                {
                    Id = diningTableId,
                    DiningTableAreaId = Guid.Empty,
                    DiningTableType = -1,
                    Name = "",
                    TenantId = YtSession<Guid>.TenantId,
                });
            }
            // If the repository returns an earlier quick order, that order is handed back and no
            // new one is created. DiningTableId.Value throws if that order has no table.
            var res = await _repository.GetLastOrder(OrderType.CustomPlaceAnOrder);
            if (res != null)
            {
                return new QuickOrderResultDto()
                {
                    OrderNo = res.OrderNo,
                    DiningTableId = res.DiningTableId.Value,
                    SerialNumber = res.SerialNumber,
                    CustomNo = res.CustomNo
                };
            }
            // SerialNumber here comes from GetSerialNumberV2, which continues from today's latest
            // quick order and wraps inside the SerialMin to SerialMax range.
            var entity = new OrderInfo()
            {
                OrderNo = Utils.GetRandomOrderNoString(12, "OD"),
                Id = Guid.NewGuid(),
                DiningTableId = diningTableId,
                Status = OrderStatus.Ordering,
                Remark = "快餐点餐",
                OrderType = OrderType.CustomPlaceAnOrder,
                ActualNumberDiners = 0,
                CreationTime = DateTime.Now,
                SerialNumber = await GetSerialNumberV2(OrderType.CustomPlaceAnOrder),
                Source = OrderSourceType.Physics,
                IsSync = false,
                CreatorId = YtSession<Guid>.Id,
                IsPurchase = false
            };
            await _repository.InsertAsync(entity);
            // CustomNo is left unset in the result because a fresh order has none yet.
            return new QuickOrderResultDto()
            {
                OrderNo = entity.OrderNo,
                DiningTableId = diningTableId,
                SerialNumber = entity.SerialNumber,
            };
        }

        /// <summary>
        /// 并台订单提交
        /// </summary>
        public async Task<string> JoinTableOrderSubmitAsync(SubmitOrderDto dto)
        {
            // Unlike SubmitAsync, there is no check for an open order on the table, no serial
            // number, no table status change and no notification. Only the order row is inserted.
            var entity = new OrderInfo()
            {
                OrderNo = Utils.GetRandomOrderNoString(12, "OD"),
                Id = Guid.NewGuid(),
                DiningTableId = dto.DiningTableId,
                Status = OrderStatus.Ordering,
                Remark = dto.Remark,
                OrderType = OrderType.Foreground,
                ActualNumberDiners = dto.ActualNumberDiners,
                CreationTime = DateTime.Now
            };
            await _repository.InsertAsync(entity);
            return entity.OrderNo;
        }

        public async Task<OrderInfo> GetInfoAsync(string orderNo)
        {
            return await _repository.GetInfoById(orderNo);
        }

        public async Task<OrderInfo> GetInfoByOrderIdAsync(Guid orderId)
        {
            return await _repository.GetInfoByOrderId(orderId);
        }

        /// <summary>
        /// Maps every dish row one to one. Each row is a single unit, so Count is set to 1 on every
        /// DTO rather than taken from the row.
        /// </summary>
        public async Task<List<OrderDishesDto>> GetOrderDishesAsync(string orderNo)
        {
            var order = await _repository.GetInfoById(orderNo);
            if (order == null) throw new CustomException("不存在订单");
            var dto = MapperUtil.GetMapper().Map<List<OrderDishes>, List<OrderDishesDto>>(order.Dishes);

            foreach (var item in dto)
            {
                //菜品是按没有分组，展示的数量固定为1
                item.Count = 1;
            }
            return dto; 
        }

        /// <summary>
        /// 取消点菜的券核验
        /// </summary>
        /// <param name="couponVerifyId"></param>
        /// <returns></returns>
        public async Task<bool> CancelOrderDishesGroupCoupons(string couponVerifyId)
        {
            // Only the first row that carries this verification id is cleared. The method returns
            // false when no row matches and writes nothing.
            var orderDish = await _orderDishesRepository.GetFirstAsync(x => x.GroupCouponVerifyId == couponVerifyId);
            if (orderDish == null) return false;
            orderDish.GroupCouponVerifyId = string.Empty;
            // Clearing the coupon also sets the platform type back to PriteDor, alongside the
            // empty verification id.
            orderDish.GroupPlatformType = Common.Enums.ExternalPlatformType.PriteDor;
            await _orderDishesRepository.UpdateAsync(orderDish);
            return true;
        }

        /// <summary>
        /// Returns the entity rows themselves, so callers can change and save them without a
        /// mapping step.
        /// </summary>
        public async Task<List<OrderDishes>> GetOrderDishesOriginalAsync(string orderNo)
        {
            var order = await _repository.GetInfoById(orderNo);
            if (order == null) throw new CustomException("不存在订单");
            return order.Dishes;
        }

        public async Task<List<OrderDishesDto>> GetOrderDishesGroupAsync(string orderNo)
        {
            var order = await _repository.GetInfoById(orderNo);
            if (order == null) throw new CustomException("不存在订单");
            List<OrderDishesDto> all = new List<OrderDishesDto>();
            // Row counts per OrderDishesGroup give each line's quantity. For example, three rows
            // in group A and one in group B give A=3 and B=1.
            var groupedData = order.Dishes.GroupBy(g => g.OrderDishesGroup)
            .ToDictionary(group => group.Key, group => group.Count());

            foreach (var item in groupedData)
            {
                // The first row of each group stands for the whole group. Its mapped DTO carries
                // the group's price fields and the group count.
                var entity = order.Dishes.FirstOrDefault(x => x.OrderDishesGroup == item.Key);
                var dto = MapperUtil.GetMapper().Map<OrderDishes, OrderDishesDto>(entity);
                dto.Count = item.Value;
                // The DTO stands for several rows, so no single row id is kept.
                dto.OrderDishesId = null;

                // Guid.Empty is turned into null so the null tests that split plain dishes from
                // package dishes below treat both the same way.
                if (dto.PackageId == Guid.Empty)
                {
                    dto.PackageId = null;
                }
                all.Add(dto);
            }

            // Plain dishes come first, largest quantity first. Package dishes follow, newest
            // JoinDate first.
            var dishesLs = all.Where(x => x.PackageId == null).OrderByDescending(x => x.Count).ToList();
            var packageLs = all.Where(x => x.PackageId != null).OrderByDescending(x => x.JoinDate).ToList();

            return dishesLs.Concat(packageLs).ToList();
        }

        /// <summary>
        /// 转菜:单菜转非会员账户(自动转移到空账户)(有会员:进入默认账户)
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ChangeOneDishesToNewOrderAsync(DishesChangeOrderBaseDto dto)
        {
            var order = await _repository.GetInfoById(dto.OrderNo);
            var newOrder = await _repository.GetInfoById(dto.ToOrderNo);

            // A given OrderDishesId picks one row; without it, the rows of OrderDishesGroup are
            // picked.
            var items = order.Dishes.WhereIF(dto.OrderDishesId != null, x => x.Id == dto.OrderDishesId)
                .WhereIF(dto.OrderDishesId == null, x => x.OrderDishesGroup == dto.OrderDishesGroup);
            // The returned-dish check covers every matching row, before Take limits the count. So
            // a group with any returned row cannot be transferred at all.
            if (items.Any(x => x.IsReturn)) throw new CustomException("已退菜品无法转菜!");
            // Moves at most dto.Count rows. For example, a group of 4 with Count 2 moves the first
            // two rows, and the other two stay on the source order.
            var list = items.Take(dto.Count).ToList();
            foreach (var item in list)
            {
                item.OrderId = newOrder.Id;

                //账户有会员，新账户非会员,设置为非会员价格
                if (order.MemberId != null && order.MemberId != Guid.Empty &&
                    ((newOrder.MemberId == null || newOrder.MemberId == Guid.Empty)))
                    item.IsMemberPrice = false;
                //账户非会员，新账户有会员,设置为会员价格
                if ((order.MemberId == null || order.MemberId == Guid.Empty) &&
                    newOrder.MemberId != null && newOrder.MemberId != Guid.Empty)
                    item.IsMemberPrice = true;

                // Any per-dish discount is dropped on transfer, so the price below is recomputed
                // from the base and member prices alone.
                item.DiscountType = 0;
                item.DiscountValue = decimal.Zero;

                // The price is worked out on a mapped DTO by CalculatePrice and copied back to the
                // entity before it is saved.
                var dishesDto = MapperUtil.GetMapper().Map<OrderDishes, OrderDishesDto>(item);
                dishesDto.CalculatePrice();
                item.DishesPrice = dishesDto.DishesPrice;

                await _orderDishesRepository.UpdateAsync(item);

                // For a package line, its child rows (same PackageId and JoinDate, DishesId
                // different from PackageId) move with it, so the package is not split across
                // orders.
                if (item.PackageId != null && item.PackageId != Guid.Empty) //如果有套菜,也转移
                {
                    var packageDishes = await _orderDishesRepository.GetListAsync(x => x.PackageId == item.PackageId && x.JoinDate == item.JoinDate && x.DishesId != x.PackageId);
                    foreach (var it in packageDishes)
                    {
                        it.OrderId = newOrder.Id;
                    }
                    await _orderDishesRepository.UpdateRangeAsync(packageDishes);
                }
            }

            //更改台桌状态
            var table = await _diningTableService.GetInfoAsync(newOrder.DiningTableId.Value);
            if (table.Status == DiningTableStatus.TableOccupancy)
                await _diningTableService.SetTableStatusAsync(table.Id, DiningTableStatus.TableFrozen);

            // The ToChange ticket carries both the new table (Id) and the old table (OldId), and
            // lists only the rows that moved.
            await _customPrintService.SendAsync(new CustomPrintSendDto()
            {
                OrderNo = order.OrderNo,
                Id = newOrder.DiningTableId,
                OldId = order.DiningTableId,
                TicketType = TicketType.ToChange
            }, list);

            if (YtSession<int>.DeviceType == DeviceType.Client)
            {
                await ClientNotifyHelper.SendOrderNotifyAsync(order.OrderNo);
            }
            return true;
        }

        /// <summary>
        /// 取消订单
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="remark"></param>
        /// <returns></returns>
        public async Task<bool> CancelOrderAsync(string orderNo,string remark = "")
        {
            var order = await _repository.GetInfoById(orderNo);
            // Only an open order can be cancelled.
            if (order.Status is not OrderStatus.Ordering) throw new CustomException("状态不正确");
            // Cancelling needs every dish returned first. An order with no dishes passes this
            // check.
            if (order.Dishes.Any(x => !x.IsReturn)) throw new CustomException("已下单无法撤台!");

            order.Status = OrderStatus.Cancelled;
            order.CancelDate = DateTime.Now;
            // IsSync is reset so the cancelled state is picked up by the next sync. The Remark is
            // overwritten with the argument, which is empty by default.
            order.IsSync = false;
            order.Remark = remark;
            var result = await _repository.UpdateAsync(order);
            // The table is freed only when the order update succeeded.
            if (result)
            {
                await _diningTableService.SetTableStatusAsync(order.DiningTableId.Value, DiningTableStatus.TableIdle);
            }
            return result;
        }

        /// <summary>
        /// 菜品退菜
        /// </summary>
        public async Task<bool> ReturnDishesAsync(ReturnDishesDto dto)
        {
            var order = await _repository.GetInfoById(dto.OrderNo);
            if (order.Status != OrderStatus.Ordering) throw new CustomException("状态不正确");
            var dishes = order.Dishes
                .WhereIF(dto.OrderDishesId != null, x => x.Id == dto.OrderDishesId)
                .WhereIF(dto.OrderDishesId == null, x => x.OrderDishesGroup == dto.OrderDishesGroup);
            // If any verified coupon of this order has the same dish name as the first selected
            // row, the return is refused until that verification is undone.
            if ((await GetOrderGroupCouponList(dto.OrderNo)).Count(x => x.DishesName == dishes.FirstOrDefault()?.DishesName) >= 1)
            {
                throw new CustomException("请先撤销核验后再操作");
            }
            // Rows already returned are skipped before Count is applied. For example, a group of 5
            // with 2 returned and Count 2 returns two of the remaining three.
            var list = dishes.Where(x => !x.IsReturn).Take(dto.Count).ToList();
            foreach (var item in list)
            {
                item.IsReturn = true;
                // The price is moved into RefundAmount and zeroed, so totals that sum DishesPrice
                // drop the dish while the refunded amount stays recorded.
                item.RefundAmount = item.DishesPrice;
                item.DishesPrice = decimal.Zero;
                
                item.IsSync = false;
            }
            var result = await _orderDishesRepository.UpdateRangeAsync(list);
            // The Withdraw ticket is sent whatever value the update returned, and lists only the
            // rows returned in this call.
            await _customPrintService.SendAsync(new CustomPrintSendDto()
            {
                OrderNo = order.OrderNo,
                Id = order.DiningTableId,
                TicketType = TicketType.Withdraw
            }, list);

            if (YtSession<int>.DeviceType == DeviceType.Client)
            {
                await ClientNotifyHelper.SendOrderNotifyAsync(order.OrderNo);
            }

            return result;
        }

        /// <summary>
        /// 标记下单菜品为串菜
        /// </summary>
        public async Task<bool> SetCrossDishesStatusAsync(string orderNo, bool isCrossDishes)
        {
            var order = await _repository.GetFirstAsync(x => x.OrderNo == orderNo);
            if (order.Status != OrderStatus.Ordering) throw new CustomException("状态不正确");
            // Applies to every row not already returned. The flag is set on all of them together
            // and IsSync is reset on each.
            var list = order.Dishes.Where(x => !x.IsReturn).ToList();
            foreach (var item in list)
            {
                item.IsCrossDishes = isCrossDishes;
                item.IsSync = false;
            }
            await _orderDishesRepository.UpdateRangeAsync(list);
            return true;
        }

        /// <summary>
        /// 设置菜品金额，修改菜品折扣
        /// </summary>
        public async Task<bool> SetDishesDiscountAsync(DishesDiscountParamDto dto)
        {
            var order = await _repository.GetFirstAsync(x => x.OrderNo == dto.OrderNo);
            if (order.Status != OrderStatus.Ordering) throw new CustomException("状态不正确");
            // Only the first row with this DishesId gets the discount, even when several rows of
            // the same dish exist.
            var dishes = order.Dishes.FirstOrDefault(x => x.DishesId == dto.DishesId);
            if (dishes == null) throw new CustomException("参数不正确");
            dishes.DiscountType = dto.DiscountType;
            dishes.DiscountValue = dto.DiscountValue;
            // The discounted price is taken from the caller as it is. Nothing here recomputes it
            // from DiscountType and DiscountValue.
            dishes.DishesPrice = dto.DiscountAfterValue;

            return await _orderDishesRepository.UpdateAsync(dishes);
        }

        /// <summary>
        /// 取消折扣
        /// </summary>
        public async Task<bool> CancelDishesDiscountAsync(OrderBaseDto dto)
        {
            var order = await _repository.GetFirstAsync(x => x.OrderNo == dto.OrderNo);
            if (order.Status != OrderStatus.Ordering) throw new CustomException("状态不正确");
            var dishes = order.Dishes.FirstOrDefault(x => x.DishesId == dto.DishesId);
            if (dishes == null) throw new CustomException("参数不正确");
            dishes.DiscountType = 0;
            dishes.DiscountValue = 0;
            // Cancelling restores OriginalPrice and zeroes both discount fields. Member pricing is
            // not applied again here.
            dishes.DishesPrice = dishes.OriginalPrice;

            return await _orderDishesRepository.UpdateAsync(dishes);
        }

        /// <summary>
        /// 赠送菜品
        /// </summary>
        public async Task<bool> SetIsGiveAsync(SetDishesIsGiveDto dto)
        {
            var order = await _repository.GetFirstAsync(x => x.OrderNo == dto.OrderNo);
            if (order.Status != OrderStatus.Ordering) throw new CustomException("状态不正确");
            // Rows are picked as in ReturnDishesAsync, but rows already returned are not filtered
            // out before Take.
            var list = order.Dishes
                .WhereIF(dto.OrderDishesId != null, x => x.Id == dto.OrderDishesId)
                .WhereIF(dto.OrderDishesId == null, x => x.OrderDishesGroup == dto.OrderDishesGroup).Take(dto.Count)
                .ToList();
            foreach (var item in list)
            {
                item.IsGive = true;
            }
            return await _orderDishesRepository.UpdateRangeAsync(list);
        }

        public async Task<bool> ChangeTableIdAsync(string orderNo, Guid toDiningTableId)
        {
            var order = await _repository.GetInfoById(orderNo);
            // The order must be open.
            if (order.Status is not OrderStatus.Ordering) throw new CustomException("状态不正确");
            var toTable = await _diningTableService.GetInfoAsync(toDiningTableId);

            // The target table must be idle.
            if(toTable.Status is not DiningTableStatus.TableIdle) throw new CustomException("仅允许转移至空闲桌台！");
            // The old table id is kept for freeing that table and for the Transfer ticket after
            // the order points at the new table.
            var oldTableId = order.DiningTableId;
            order.DiningTableId = toDiningTableId;
            var result = await _repository.UpdateAsync(order);
            if (result)
            {
                // The old table is freed and the new one frozen only when the order update
                // succeeded.
                await _diningTableService.SetTableStatusAsync(oldTableId.Value, DiningTableStatus.TableIdle);
                await _diningTableService.SetTableStatusAsync(toDiningTableId, DiningTableStatus.TableFrozen);
            }
            // The Transfer ticket is sent regardless of the update result. It lists every dish of
            // the order, including returned ones.
            await _customPrintService.SendAsync(new CustomPrintSendDto()
            {
                OrderNo = order.OrderNo,
                Id = order.DiningTableId,
                OldId = oldTableId,
                TicketType = TicketType.Transfer
            }, order.Dishes);

            if (YtSession<int>.DeviceType == DeviceType.Client)
            {
                await ClientNotifyHelper.SendOrderNotifyAsync(order.OrderNo);
            }
            return result;
        }

        /// <summary>
        /// 催菜
        /// </summary>
        public async Task<bool> UrgeAsync(OrderBaseDto dto)
        {
            var order = await _repository.GetInfoById(dto.OrderNo);
            // There is no status check. The Urge ticket lists just the first row of the requested
            // dish, and the method always returns true.
            await _customPrintService.SendAsync(new CustomPrintSendDto()
            {
                OrderNo = order.OrderNo,
                Id = order.DiningTableId,
                TicketType = TicketType.Urge
            }, order.Dishes.Where(x => x.DishesId == dto.DishesId).Take(1).ToList());
            return true;
        }

        /// <summary>
        /// 取消套菜
        /// </summary>
        public async Task<bool> CancelPackageAsync(OrderBaseDto dto)
        {
            var order = await _repository.GetFirstAsync(x => x.OrderNo == dto.OrderNo);
            if (order.Status != OrderStatus.Ordering) throw new CustomException("状态不正确");
            // Only the first matching row has IsPackage cleared, and a missing dish throws the
            // same status message as a wrong status.
            var dishes = order.Dishes.FirstOrDefault(x => x.DishesId == dto.DishesId);
            if (dishes == null) throw new CustomException("状态不正确");
            dishes.IsPackage = false;
            return await _orderDishesRepository.UpdateAsync(dishes);
        }

        /// <summary>
        /// 批量增加菜品
        /// </summary>
        public async Task<bool> BatchAddDishesAsync(AddDishesDto dto)
        {
            var order = await _repository.GetFirstAsync(x => x.OrderNo == dto.OrderNo);
            // The order must be open.
            if (order.Status != OrderStatus.Ordering) throw new CustomException("状态不正确");

            // Quantity limits are checked before anything is written, so one dish over its limit
            // rejects the whole batch.
            CheckCount(dto.Dishes);
            var groupCoupons = await GetOrderGroupCouponList(dto.OrderNo);
            foreach (var item in dto.Dishes)
            {
                if (item.DishesProcessing.Any())
                {
                    // Processing options add their Price strings parsed as decimals to the dish.
                    // For example, options priced "2" and "3.5" give 5.5 and a name joined with
                    // "、". A price string that is not a number makes decimal.Parse throw.
                    item.DishesProcessingPrice = item.DishesProcessing.Sum(c => decimal.Parse(c.Price));
                    item.DishesProcessingName = string.Join("、", item.DishesProcessing.Select(x => x.Name));
                }
                // Negative prices from the caller become zero.
                if (item.DishesPrice < 0) item.DishesPrice = 0;
                if (order.OrderType == OrderType.CustomPlaceAnOrder)
                {
                    // For quick orders, each incoming dish takes the first verified coupon with
                    // the same name and price that no dish in this batch has claimed yet. For
                    // example, two identical dishes and coupons A and B: the first takes A, and A
                    // is then seen as claimed, so the second takes B.
                    var groupCoupon = groupCoupons.Where(x => x.DishesName == item.DishesName && x.DishesPrice == item.DishesPrice)
                        .Where(x => !dto.Dishes.Select(d => d.GroupCouponVerifyId).Contains(x.VerifyId)).FirstOrDefault();

                    if (groupCoupon != null)
                        item.GroupCouponVerifyId = groupCoupon.VerifyId;
                }
            }
            var list = MapperUtil.GetMapper().Map<List<OrderDishes>>(dto.Dishes);


            // Dish data is fetched only for dishes that are not temporary, because temporary
            // dishes have no catalogue entry to read a member price from.
            var dishesInfoList = await _dishesService.GetListAsync(list.Where(x => x.IsTemporaryDishes == false).Select(x => x.DishesId).ToList());
            foreach (var item in list)
            {
                item.OrderId = order.Id;
                item.DishesPracticeName = !string.IsNullOrWhiteSpace(item.DishesPracticeName) ? item.DishesPracticeName : "";
                item.DishesProcessingName = !string.IsNullOrWhiteSpace(item.DishesProcessingName) ? item.DishesProcessingName : "";
                // A positive discount value always sets DiscountType to 1, whatever type the
                // caller sent.
                if (item.DiscountValue > 0)
                {
                    item.DiscountType = 1;
                }
                //账户有会员，菜品改为会员价格
                if (order.MemberId != null && order.MemberId != Guid.Empty)
                {
                    //重新取菜品价格，而不是从页面取，以防菜品价格被修改
                    item.IsMemberPrice = true;
                    if (!item.IsTemporaryDishes)
                    {
                        item.DishesPrice = dishesInfoList.FirstOrDefault(x => x.Id == item.DishesId).Specifications
                        .FirstOrDefault(s => s.Id == item.DishesSpecificationId).MemberPrice;
                    }
                }
            }
            // The order's Remark is replaced by the batch remark, and IsPurchase marks that dishes
            // have been placed.
            order.Remark = dto.Remark;
            order.IsPurchase = true;
            // The order is saved, then the dish rows are inserted, then the table is frozen, in
            // that order.
            await _repository.UpdateAsync(order);
            await _orderDishesRepository.InsertRangeAsync(list);
            await _diningTableService.SetTableStatusAsync(order.DiningTableId.Value, DiningTableStatus.TableFrozen);

            // Printing depends on the device. A Client device sends the full placement and
            // Fuwuyuan tickets itself. Any other device prints only dishes tied to a specific
            // printer, through SendTemporaryDishesPrintAsync.
            if (YtSession<int>.DeviceType == DeviceType.Client && order.OrderType == OrderType.Foreground)
            {
                await SendPrintV2Async(list, TicketType.TemporaryPlacementTicket);
                await SendPrintV2Async(list, TicketType.Fuwuyuan);
            }
            if (YtSession<int>.DeviceType != DeviceType.Client && order.OrderType == OrderType.Foreground)
            {
                //如果是前台点餐，且是前台电脑，打印未知菜品
                await SendTemporaryDishesPrintAsync(list, TicketType.TemporaryPlacementTicket);
            }

            // Foreground orders also go to the custom print service for both ticket types,
            // whatever the device. Quick orders get no ticket at this step.
            if (order.OrderType == OrderType.Foreground)
            {
                await _customPrintService.SendAsync(new CustomPrintSendDto()
                {
                    OrderNo = order.OrderNo,
                    Id = order.DiningTableId,
                    TicketType = TicketType.Fuwuyuan
                }, list);
                await _customPrintService.SendAsync(new CustomPrintSendDto()
                {
                    OrderNo = order.OrderNo,
                    Id = order.DiningTableId,
                    TicketType = TicketType.TemporaryPlacementTicket
                }, list);
            }

            if (YtSession<int>.DeviceType == DeviceType.Client)
            {
                await ClientNotifyHelper.SendOrderNotifyAsync(order.OrderNo);
            }

            return true;
        }

        /// <summary>
        /// Checks each non-temporary dish's row count in the batch against its remaining orderable
        /// count in YtCache. For example, three rows of a dish whose cached limit is 2 throw with
        /// the dish name and the limit 2.
        /// </summary>
        private void CheckCount(List<OrderDishesDto> list)
        {
            // Dish ids marked temporary are excluded from the limit check, since the cached counts
            // are looked up only for catalogue dishes.
            var temporaryDishesList = list.Where(x => x.isTemporaryDishes).Select(x=>x.DishesId).ToList();
            var items = list.GroupBy(x => new { x.DishesId, x.DishesName }).Select(x => new Entitys.Dishes()
            {
                Id = x.Key.DishesId,
                Name = x.Key.DishesName,
                Count = x.Count()
            });
            foreach (var item in items)
            {
                if (!temporaryDishesList.Any(x=>x == item.Id))
                {
                    var canAddCount = YtCache<int>.DishesCountCache[item.Id];
                    if (item.Count > canAddCount)
                    {
                        throw new CustomException($"{item.Name} 超出最大可下单数量，最大下单数量为{canAddCount}");
                    }
                }
            }
        }

        /// <summary>
        /// 结算
        /// </summary>
        public async Task<bool> SettlementAsync(OrderSettlementDto dto)
        {
            // IsClearTable is forced to true, so the table status set later is always TableIdle
            // for foreground orders.
            dto.IsClearTable = true;
            var order = await _repository.GetInfoById(dto.OrderNo);
            // Stops a second settlement of an order that has already left Ordering.
            if (order.Status != OrderStatus.Ordering) throw new CustomException("您已完成了结算！");
            // A false result, such as a failed member transfer, returns before anything is saved.
            // The in-memory changes made by NormalSettlementAsync are then discarded.
            if (!await NormalSettlementAsync(order, dto)) return false;
            order.IsSync = false;
            // A quick order created today gets its CreationTime moved to the settlement time.
            // Quick orders from earlier days keep their original time.
            if (order.OrderType == OrderType.CustomPlaceAnOrder)
            {
                if (order.CreationTime.Date == DateTime.Now.Date)
                    order.CreationTime = DateTime.Now;
            }
            await _repository.UpdateAsync(order);            
            // Only foreground orders have a real table to release. The quick-order placeholder
            // table is left as it is.
            if (order.OrderType == OrderType.Foreground)
            {
                await _diningTableService.SetTableStatusAsync(order.DiningTableId.Value, dto.IsClearTable ? DiningTableStatus.TableIdle : DiningTableStatus.Settlement);
            }

            if (YtSession<int>.DeviceType == DeviceType.Client)
            {
                await SendPrintV2Async(order.Dishes, TicketType.SettlementTicket);
                if (order.OrderType == OrderType.CustomPlaceAnOrder)
                {
                    await SendPrintV2Async(order.Dishes, TicketType.TemporaryPlacementTicket);
                }
            }
            // Free orders send the settlement ticket (and, for quick orders, the placement ticket)
            // through SendPrintV2Async whatever the device type.
            if(dto.IsFree) 
            {
                await SendPrintV2Async(order.Dishes, TicketType.SettlementTicket);
                if (order.OrderType == OrderType.CustomPlaceAnOrder)
                {
                    await SendPrintV2Async(order.Dishes, TicketType.TemporaryPlacementTicket);
                }
            }
            //前台电脑，快餐模式
            if (YtSession<int>.DeviceType != DeviceType.Client && order.OrderType == OrderType.CustomPlaceAnOrder)
            {
                await SendTemporaryDishesPrintAsync(order.Dishes, TicketType.TemporaryPlacementTicket);
            }
            // A null IsPrintSettlementTicket counts as yes. Only an explicit false skips the
            // custom settlement ticket.
            if (dto.IsPrintSettlementTicket != null)
            {
                if (dto.IsPrintSettlementTicket.Value)
                {
                    await _customPrintService.SendAsync(new CustomPrintSendDto()
                    {
                        OrderNo = order.OrderNo,
                        Id = order.DiningTableId,
                        TicketType = TicketType.SettlementTicket
                    }, order.Dishes);
                }
            }
            else
            {
                await _customPrintService.SendAsync(new CustomPrintSendDto()
                {
                    OrderNo = order.OrderNo,
                    Id = order.DiningTableId,
                    TicketType = TicketType.SettlementTicket
                }, order.Dishes);
            }
            if (order.OrderType == OrderType.CustomPlaceAnOrder)
            {
                await _customPrintService.SendAsync(new CustomPrintSendDto()
                {
                    OrderNo = order.OrderNo,
                    Id = order.DiningTableId,
                    TicketType = TicketType.TemporaryPlacementTicket
                }, order.Dishes);
            }
            //本地客户端需要返回已支付金额
            await Common.PaymentReportChannelHelper.WriteAsync($"-1,{dto.PaidAmount+dto.MemberPaidAmount}");
            if (YtSession<int>.DeviceType == DeviceType.Client)
            {
                await ClientNotifyHelper.SendOrderNotifyAsync(order.OrderNo);
            }
            return true;
        }

        /// <summary>
        /// 预结单
        /// </summary>
        public async Task<bool> PreSettlementAsync(OrderBaseDto dto)
        {
            var order = await _repository.GetInfoById(dto.OrderNo);
            // Only open orders can get a pre-settlement ticket.
            if (order.Status != OrderStatus.Ordering) throw new CustomException("状态不正确");

            // The quick-order CreationTime refresh happens only in memory. This method saves
            // nothing.
            if (order.OrderType == OrderType.CustomPlaceAnOrder)
            {
                if (order.CreationTime.Date == DateTime.Now.Date)
                    order.CreationTime = DateTime.Now;
            }
            await _customPrintService.SendAsync(new CustomPrintSendDto()
            {
                OrderNo = order.OrderNo,
                Id = order.DiningTableId,
                TicketType = TicketType.PreSettlementTicket
            }, order.Dishes);
            return true;
        }
        /// <summary>
        /// 打印结账单
        /// </summary>
        /// <returns></returns>
        public async Task<bool> PrintSettlementTicketAsync(OrderBaseDto dto)
        {
            var order = await _repository.GetInfoById(dto.OrderNo);
            // Reprinting the settlement ticket needs the order to be Paid already.
            if (order.Status != OrderStatus.Paid) throw new CustomException("状态不正确");

            if (order.OrderType == OrderType.CustomPlaceAnOrder)
            {
                if (order.CreationTime.Date == DateTime.Now.Date)
                    order.CreationTime = DateTime.Now;
            }
            await _customPrintService.SendAsync(new CustomPrintSendDto()
            {
                OrderNo = order.OrderNo,
                Id = order.DiningTableId,
                TicketType = TicketType.SettlementTicket
            }, order.Dishes);
            return true;
        }

        /// <summary>
        /// 此结账方式会产生会员转账
        /// </summary>
        public async Task<bool> NormalSettlementAsync(OrderInfo order, OrderSettlementDto dto)
        {
            // Copies the payment fields onto the order and marks it Paid. Saving is left to the
            // caller, as SettlementAsync does after this returns true.
            order.PaidAmount = dto.PaidAmount;
            
            order.PayMethod = dto.PayMethod;
            
            order.Status = OrderStatus.Paid;
            
            order.PaidDate = DateTime.Now;
            
            order.IsFree = dto.IsFree;
            
            order.FreeReason = dto.FreeReason;
            
            order.DiscountType = dto.DiscountType;
            
            order.DiscountValue = dto.DiscountValue;
            
            order.DiscountAmount = dto.DiscountAmount;
            
            order.InvoiceStatus = dto.InvoiceStatus;
            
            order.TransactionNo = dto.TransactionNo;
            
            // The cashier is the user in the current session, not a value from the request.
            var user = YtSession<AccountSession>.CurrentUser;
            order.CashierEmployeeId = user.Id;
            order.CashierEmployeeName = user.RealName;
            
            //赋值支付方法和付款
            SetPaidAmount(order,dto);
            // Only a positive member-paid amount triggers a member transfer. MemberId.Value throws
            // if the request carries no member id in that case.
            if (dto.MemberPaidAmount > 0)
            {
                order.MemberId = dto.MemberId;
                order.MemberPaidAmount = dto.MemberPaidAmount;
                //转账到商家账户
                var transferred = await _memberServiceApi.SendAsync<bool, MemberTransactionDto>("Transaction", new MemberTransactionDto()
                {
                    MemberId = dto.MemberId.Value,
                    Amount = dto.MemberPaidAmount,
                    Password = "快餐点餐",
                    Remark = $"订单结算:{order.OrderNo}"
                });
                if (!transferred) return transferred;
            }
            return true;
        }
        //赋值支付方法和付款
        private void SetPaidAmount(OrderInfo order, OrderSettlementDto dto)
        {
            // Pay method values of 100 and above are custom methods, and their amount goes to
            // CustomPaidAmount.
            if(dto.PayMethod >= 100)
            {
                //自定义支付方法
                order.CustomPaidAmount = dto.PaidAmount;
                return;
            }
            // Aggregate payment fills JuhePaidAmount and cash fills CashPaidAmount. Any other
            // value below 100 fills none of the split amount fields.
            switch (dto.PayMethod)
            {
                case (int)PayMethodType.Polymerization:
                    order.JuhePaidAmount = dto.PaidAmount;
                    break;
                case (int)PayMethodType.Cash:
                    order.CashPaidAmount = dto.PaidAmount;
                    break;
            }
        }

        /// <summary>
        /// 快餐结算,没有打印
        /// </summary>
        public async Task<bool> QuickSettlementAsync(OrderSettlementDto dto)
        {
            // The serial number counts every order of this tenant created today, of any type, plus
            // one. For example, 7 orders today give "0008".
            var count = await _repository.CountAsync(x => x.CreationTime.Date == DateTime.Now.Date && x.TenantId == YtSession<Guid>.TenantId);

            // The order is inserted directly as Paid, with no table, no dishes, no member transfer
            // and no printing.
            var entity = new OrderInfo()
            {
                SerialNumber = $"{count + 1}".PadLeft(4, '0'),
                OrderNo = Utils.GetRandomOrderNoString(12, "OD"),
                Id = Guid.NewGuid(),
                Status = OrderStatus.Paid,
                OrderType = OrderType.CustomPlaceAnOrder,
                CreationTime = DateTime.Now,
                PaidAmount = dto.PaidAmount,
                PayMethod = dto.PayMethod,
                PaidDate = DateTime.Now,
                IsFree = dto.IsFree,
                FreeReason = dto.FreeReason,
                DiscountType = dto.DiscountType,
                DiscountValue = dto.DiscountValue,
                InvoiceStatus = dto.InvoiceStatus,
                IsSync = false
            };

            return await _repository.InsertAsync(entity);
        }

        /// <summary>
        /// 并台
        /// </summary>
        public async Task<bool> MergeOrderAsync(MergeOrderDto dto)
        {
            // Both orders are loaded with their dishes in one query, so a missing source or target
            // shows up as null below.
            var list = await _repository.AsQueryable().Includes(x => x.Dishes).Where(x => x.OrderNo == dto.OrderNo || x.OrderNo == dto.ToOrderNo).ToListAsync();
            var order = list.FirstOrDefault(x => x.OrderNo == dto.OrderNo);
            var newOrder = list.FirstOrDefault(x => x.OrderNo == dto.ToOrderNo);

            // The null-conditional makes a missing target order fail this check too.
            if (newOrder?.Status != OrderStatus.Ordering) throw new CustomException("状态不正确");
            // Merging is refused when either order has a member, since dish prices would then mix
            // member and non-member pricing.
            if (list.Any(x => x.MemberId != null && x.MemberId != Guid.Empty))
            {
                throw new CustomException("使用会员后不支持并台！");
            }

            // Merging is refused when any dish on either order has a discount value.
            if (list.Any(x => x.Dishes.Any(d => d.DiscountValue > decimal.Zero)))
            {
                throw new CustomException("当前餐台或目标餐台中有菜品参与优惠，不支持并台！");
            }
            var tableId = newOrder.DiningTableId;
            // Every source row moves to the target, returned rows included.
            foreach (var item in order.Dishes)
            {
                item.OrderId = newOrder.Id;
            }

            //更新菜品订单id
            var res = await _orderDishesRepository.UpdateRangeAsync(order.Dishes);

            //更新订单状态
            if (res && await this.CancelOrderAsync(order.OrderNo))
            {
                //更新桌台状态
                await _diningTableService.SetTableStatusAsync(tableId.Value, DiningTableStatus.TableFrozen);
            }

            // This notify is sent whatever the device type, using the source order number.
            await ClientNotifyHelper.SendOrderNotifyAsync(dto.OrderNo);
            return res;
        }

        /// <summary>
        /// 设置会员
        /// </summary>
        public async Task<bool> SetOrderMemberAsync(SetOrderMemberDto dto)
        {
            var order = await GetInfoAsync(dto.OrderNo);
            if (order.Status != OrderStatus.Ordering) throw new CustomException("状态不正确");
            // Each dish's member flag follows the new member id, Guid.Empty counting as none, and
            // its price is recomputed through CalculatePrice on a mapped DTO.
            foreach (var it in order.Dishes)
            {
                if (dto.MemberId != null && dto.MemberId != Guid.Empty)
                {
                    it.IsMemberPrice = true;
                }
                else
                {
                    it.IsMemberPrice = false;
                }
                var dishesDto = MapperUtil.GetMapper().Map<OrderDishes, OrderDishesDto>(it);
                dishesDto.CalculatePrice();
                it.DishesPrice = dishesDto.DishesPrice;
                it.LastModificationTime = DateTime.Now;
            }
            order.MemberId = dto.MemberId;
            order.MemberName = dto.MemberName;

            // Dish rows are saved only when the order update succeeds. The method returns true
            // either way.
            if (await _repository.UpdateAsync(order))
            {
                await _orderDishesRepository.UpdateRangeAsync(order.Dishes);
            }
            return true;
        }

        /// <summary>
        /// 检查支付状态
        /// </summary>
        /// <returns>true已支付，false未支付</returns>
        public async Task<bool> CheckPaymentStatusAsync(string orderNo)
        { 
            var order = await GetInfoAsync(orderNo);
            // Only Paid counts as paid. Partial and every other status return false.
            if (order.Status == OrderStatus.Paid) return true;
            return false;
        }

        public async Task<SettleAccountInfo> GetSettleAccountInfoAsync()
        {
            // Collects every open, non-quick order of the tenant with its dishes, so the result is
            // the amount still unsettled across all tables.
            var orders = await _repository.AsQueryable().Includes(x=>x.Dishes).Where(x=>x.TenantId == YtSession<Guid>.TenantId).Where(x => x.OrderType != OrderType.CustomPlaceAnOrder).Where(x => x.Status == OrderStatus.Ordering).ToListAsync();
            List<OrderDishes> all = new List<OrderDishes>();
            foreach (var order in orders.Where(x=>x.Status == OrderStatus.Ordering))
            {
                all.AddRange(order.Dishes);
            }
            var list = MapperUtil.GetMapper().Map<List<OrderDishes>, List<OrderDishesDto>>(all);
            return new SettleAccountInfo()
            {
                UnsettledAmount = list.Where(x=>x.IsReturn == false && x.IsGive == false).Sum(c=>c.CalculatedPrice)
            };
        }

        public async Task<OrderInfoDto> GetOrderInfoAsync(string orderNo)
        {
            var order = await GetInfoAsync(orderNo);
            var table = await _diningTableService.GetInfoAsync(order.DiningTableId.Value);
            var dishes = MapperUtil.GetMapper().Map<List<OrderDishes>, List<OrderDishesDto>>(order.Dishes.ToList());
            foreach (var item in dishes)
            {
                // The stored member flag is replaced on each DTO by whether the order currently
                // has a member.
                item.IsMemberPrice = order.MemberId != null && order.MemberId != Guid.Empty;
            }
            var dto = MapperUtil.GetMapper().Map<OrderInfo, OrderInfoDto>(order);
            // The bill amount leaves out given and returned dishes, and sums CalculatedPrice.
            dto.BillAmount = dishes.Where(x=>x.IsGive == false && x.IsReturn == false).Sum(x => x.CalculatedPrice);

            dto.DiningTableId = table.Id;
            dto.DiningTableName = table.Name;
            dto.ActualNumberDiners = order.ActualNumberDiners;
            // Guid.Empty is reported as no member.
            dto.MemberId = dto.MemberId == null || dto.MemberId == Guid.Empty ? null : dto.MemberId;

            var groupCoupons = await GetOrderGroupCouponList(orderNo);
            // Coupons are attached only when the order has some. Their amount is the sum of the
            // dishes' prices they cover.
            if (groupCoupons.Any())
            {
                dto.GroupCoupons = groupCoupons;
                dto.GroupCouponAmount = groupCoupons.Sum(x => x.DishesPrice);
            }

            return dto;
        }

        /// <summary>
        /// 获取核验券列表
        /// </summary>
        private async Task<List<OrderGroupCouponDto>> GetOrderGroupCouponList(string orderNo)
        {
            var coupons = await _orderGroupCouponRepository.GetListAsync(x => x.OrderNo == orderNo);
            return MapperUtil.GetMapper().Map<List<OrderGroupCoupon>, List<OrderGroupCouponDto>>(coupons);
        }

        public async Task<bool> ClearDishesAsync(string orderNo)
        {
            var order = await GetInfoAsync(orderNo);
            // Only quick orders may have their dishes cleared, and there is no status check here.
            if (order.OrderType != OrderType.CustomPlaceAnOrder)
            {
                throw new CustomException("仅允许快餐点餐类型订单清空购物车!");
            }
            // Removes every dish row of the order from storage rather than marking rows as
            // returned.
            return await _orderDishesRepository.DeleteAsync(x => x.OrderId == order.Id);
        }

        /// <summary>
        /// 数据同步，订单返回true，插入云端，false无需处理
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public async Task<bool> SyncOrderInfoAsync(OrderInfo order)
        {
            // An order that already exists is not inserted again. Only a change of member is
            // applied, which reprices its dishes, and the method returns true.
            var existOrder = await GetInfoAsync(order.OrderNo);
            if (existOrder != null)
            {
                if (order.MemberId != existOrder.MemberId)
                {
                    //改变了账户，修改菜品金额
                    await SetOrderMemberAsync(new SetOrderMemberDto()
                    {
                        MemberId = order.MemberId,
                        MemberName = order.MemberName,
                        OrderNo = order.OrderNo
                    });
                    await ClientNotifyHelper.SendOrderNotifyAsync(order.OrderNo);
                }
                return true;
            }
            //跟新桌台状态
            order.IsSync = true;
            // An incoming open order freezes its table.
            if (order.Status == OrderStatus.Ordering)
            {
                await _diningTableService.SetTableStatusAsync(order.DiningTableId.Value, DiningTableStatus.TableFrozen);
            }
            // An incoming paid order without a payment date gets the current time. Its table moves
            // from TableIdle to Settlement, and tables in any other status are left alone.
            if (order.Status == OrderStatus.Paid)
            {
                if (order.PaidDate == null)
                {
                    order.PaidDate = DateTime.Now;
                }
                if (await _diningTableService.GetDiningTableStatus(order.DiningTableId.Value) == DiningTableStatus.TableIdle)
                {
                    await _diningTableService.SetTableStatusAsync(order.DiningTableId.Value, DiningTableStatus.Settlement);
                }
            }
            var res = await _repository.InsertAsync(order);
            await ClientNotifyHelper.SendOrderNotifyAsync(order.OrderNo);
            return res;
        }

        public async Task<List<OrderDishes>> SyncOrderDishesInfoAsync(List<OrderDishes> orderDishes)
        {
            // Rows whose ids are already stored are skipped, and the rest are inserted one at a
            // time.
            var existDishes = await _orderDishesRepository.GetListAsync(d => orderDishes.Select(x => x.Id).Contains(d.Id));

            var list = new List<OrderDishes>();
            foreach (var item in orderDishes)
            {
                if (!existDishes.Any(x => x.Id == item.Id))
                { 
                    // An insert that throws is skipped and left out of the result, so the returned
                    // list holds only the rows written by this call.
                    try
                    {
                        await _orderDishesRepository.InsertAsync(item);
                    }
                    catch(Exception)
                    {
                    //忽略异常，未写入的菜品不返回
                    continue;
                    }
                    list.Add(item);
                } 
            }
            // The notify goes out with an empty order number once all rows have been handled.
            await ClientNotifyHelper.SendOrderNotifyAsync("");
            return list;
        }

        /// <summary>
        /// 服务端发送打印信息 
        /// </summary>
        public async Task SendPrintV2Async(List<OrderDishes> modelData, TicketType ticketType)
        {
            // The order is taken from the first row's OrderId, so the list must not be empty, and
            // every row is assumed to belong to that order.
            var orderId = modelData.First().OrderId;
            var order = await _repository.GetFirstAsync(x => x.Id == orderId);
            var diningTable = await _diningTableService.GetInfoAsync(order.DiningTableId.Value);
            var dishes = await _dishesService.GetAllAsync();
            var dishesInfoList = dishes.Where(x => modelData.Select(d => d.DishesId).Contains(x.Id));
            // The print strategies come from the ticket type and the table. Kitchen strategies get
            // the per-dish back ticket, and all others get the front-desk ticket.
            var purposeTacticsList = await _printDevicePurposeTacticsService.GetUsablePurposeTacticsListAsync(new PrintDevicePurposeTacticsMatchingDto()
            {
                TicketType = ticketType,
                TableId = diningTable.Id
            });
            foreach (var item in purposeTacticsList)
            {
                if(item.PurposeType == PrintDevicePurposeType.Kitchen)
                {
                    await SendBackPrintTaskAsync(modelData, diningTable, order, item, dishesInfoList);
                }
                else
                {
                    await SendForegroundPrintTaskAsync(modelData, diningTable, order, item, dishesInfoList, ticketType);
                }
            }
        }

        /// <summary>
        /// 未知菜品下单打印 
        /// </summary>
        public async Task SendTemporaryDishesPrintAsync(List<OrderDishes> modelData, TicketType ticketType)
        {
            // Uses the same order and table lookup as SendPrintV2Async, so it also needs a
            // non-empty list of rows from one order.
            var orderId = modelData.First().OrderId;
            var order = await _repository.GetFirstAsync(x => x.Id == orderId);
            var diningTable = await _diningTableService.GetInfoAsync(order.DiningTableId.Value);
            var allDishes = await _dishesService.GetAllAsync();
            var dishesInfoList = allDishes.Where(x => modelData.Select(d => d.DishesId).Contains(x.Id));
            var purposeTacticsList = await _printDevicePurposeTacticsService.GetUsablePurposeTacticsListAsync(new PrintDevicePurposeTacticsMatchingDto()
            {
                TicketType = ticketType,
                TableId = diningTable.Id
            });

            // Handles each distinct pair of dish and printer once. Rows with no PrintDeviceId, and
            // printers with no matching strategy for this ticket type and table, print nothing.
            foreach (var dishes in modelData.DistinctBy(x => (x.DishesId, x.PrintDeviceId)))
            {
                if (dishes.PrintDeviceId.HasValue)
                {
                    var purposeTacticsDto = purposeTacticsList.FirstOrDefault(x => x.DeviceId == dishes.PrintDeviceId);
                    if(purposeTacticsDto != null)
                    {
                        // The matched strategy is changed in place so this dish prints as one
                        // merged, unsplit ticket with all its rows counted together.
                        purposeTacticsDto.IsMerge = true;
                        purposeTacticsDto.IsSplit = false;
                        await SendBackPrintTaskAsync(modelData.Where(x => x.DishesId == dishes.DishesId).ToList(), diningTable, order, purposeTacticsDto, dishesInfoList);
                    }
                }
            }
        }
        /// <summary>
        /// 服务端发送打印信息
        /// </summary>
        public async Task SendPrintAsync(List<OrderDishes> modelData, TicketType ticketType)
        {
            var orderId = modelData.First().OrderId;
            // Waits one second, reads the order, then polls up to 20 more times at three-second
            // intervals (about one minute) and stops at the first read that finds it. If it never
            // appears, order is null and the table lookup below throws.
            await Task.Delay(1000);
            var order = await _repository.GetFirstAsync(x => x.Id == orderId);
            //最大等待1分钟
            for (int i = 0; i < 20; i++)
            {
                await Task.Delay(3000);
                order = await _repository.GetFirstAsync(x => x.Id == orderId);
                if (order != null) break;
            }
            var diningTable = await _diningTableService.GetInfoAsync(order.DiningTableId.Value);
            var dishes = await _dishesService.GetAllAsync();
            var dishesInfoList = dishes.Where(x => modelData.Select(d => d.DishesId).Contains(x.Id));
            var purposeTacticsList = await _printDevicePurposeTacticsService.GetUsablePurposeTacticsListAsync(new PrintDevicePurposeTacticsMatchingDto()
            {
                TicketType = ticketType,
                TableId = diningTable.Id
            });
            foreach (var item in purposeTacticsList)
            {
                if (item.PurposeType == PrintDevicePurposeType.Kitchen)
                {
                    await SendBackPrintTaskAsync(modelData, diningTable, order, item, dishesInfoList);
                }
                else
                {
                    await SendForegroundPrintTaskAsync(modelData, diningTable, order, item, dishesInfoList, ticketType);
                }
            }
        }

        /// <summary>
        /// 服务端发打印返回信息,直接打印不展示界面
        /// </summary>
        private static async Task SendForegroundPrintTaskAsync(List<OrderDishes> modelData, DiningTableDto diningTable,
            OrderInfo order, PrintDevicePurposeTacticsDto item, IEnumerable<DishesDto> dishesInfoList, TicketType ticketType)
        {
            var printTotalOrder = new PrintTotalOrderDto()
            {
                tableName = diningTable.Name,
                IsTotal = true,
                OrderNo = order.OrderNo,
                SerialNumber = order.SerialNumber,
                NumberDine = order.ActualNumberDiners,
                //备注
                Remark = order.Remark,
                Width = item.Width,//打印纸宽度
                addPrice = order.PaidAmount,
                PayMethod = order.PayMethod == (int)PayMethodType.Polymerization ? "聚合支付" : order.PayMethod == (int)PayMethodType.Cash ? "现金" : "会员支付",
                CreationTime = order.CreationTime.ToString("yyyy-MM-dd HH:mm:ss"),
                printTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                cartList = new List<CartDishesDto>()
            };
            var allOrderDto = new List<OrderDishesDto>();

            var dishesList = modelData;
            // The strategy's Dishes value is a string. A row is kept when the text of its DishesId
            // appears in that string, and an empty value keeps all rows.
            if (!string.IsNullOrWhiteSpace(item.Dishes))
            {
                //指定部分菜品
                dishesList = dishesList.Where(x => item.Dishes.Contains(x.DishesId.ToString())).ToList();
            }
            // Rows are merged per OrderDishesGroup, with the first row as the line and the row
            // count as its quantity, as in GetOrderDishesGroupAsync.
            var groupedData = dishesList.GroupBy(g => g.OrderDishesGroup)
            .ToDictionary(group => group.Key, group => group.Count());

            foreach (var groupItem in groupedData)
            {
                var entity = dishesList.FirstOrDefault(x => x.OrderDishesGroup == groupItem.Key);
                var dto = MapperUtil.GetMapper().Map<OrderDishes, OrderDishesDto>(entity);
                dto.Count = groupItem.Value;
                dto.OrderDishesId = null;
                allOrderDto.Add(dto);
            }

            printTotalOrder.cartList.Clear();
            printTotalOrder.cartList.AddRange(MapperUtil.GetMapper().Map<List<OrderDishesDto>, List<CartDishesDto>>(allOrderDto));
            await SendForegroundPrintAsync(item.DeviceName, printTotalOrder, ticketType);
        }

        /// <summary>
        /// 服务端发打印返回信息 
        /// </summary>
        private static async Task SendBackPrintTaskAsync(List<OrderDishes> modelData, DiningTableDto diningTable, OrderInfo order, PrintDevicePurposeTacticsDto item, IEnumerable<DishesDto> dishesInfoList)
        {
            // The kitchen ticket has no payment or time fields, only table, order, serial number,
            // remark and paper width.
            var printTotalOrder = new PrintTotalOrderDto()
            {
                tableName = diningTable.Name,
                IsTotal = true,
                OrderNo = order.OrderNo,
                //备注
                Remark = order.Remark,
                Width = item.Width,//打印纸宽度
                SerialNumber = order.SerialNumber,
                cartList = new List<CartDishesDto>()
            };
            var dishesList = new List<OrderDishesDto>();
            var newDishes = modelData;
            if (!string.IsNullOrWhiteSpace(item.Dishes))
            {
                //指定部分菜品
                newDishes = newDishes.Where(x => item.Dishes.Contains(x.DishesId.ToString())).ToList();
            }
            // A merging strategy prints one line per OrderDishesGroup with its row count.
            // Otherwise every row becomes its own line.
            if (item.IsMerge)
            { 
                var groupedData = newDishes.GroupBy(g => g.OrderDishesGroup)
                .ToDictionary(group => group.Key, group => group.Count());

                foreach (var groupItem in groupedData)
                {
                    var entity = newDishes.FirstOrDefault(x => x.OrderDishesGroup == groupItem.Key);
                    var dto = MapperUtil.GetMapper().Map<OrderDishes, OrderDishesDto>(entity);
                    dto.Count = groupItem.Value;
                    dto.OrderDishesId = null;
                    dishesList.Add(dto);
                }
            }
            else
            {
                dishesList = MapperUtil.GetMapper().Map<List<OrderDishes>, List<OrderDishesDto>>(newDishes.ToList());
            }
            // A split strategy prints several tickets from the same DTO. Each send is awaited
            // before cartList is cleared and filled again for the next one.
            if (item.IsSplit)
            {
                printTotalOrder.IsTotal = false;
                if (item.IsClassSplit)
                {
                    // A class split prints one ticket per dish category, using the category of
                    // each dish in the catalogue data. A category with no lines in this list is
                    // skipped by the empty check in SendTotalPrintAsync.
                    var dict = dishesInfoList.GroupBy(x => x.DishesClassifyId).ToDictionary(g => g.Key, g => g.ToList());
                    foreach (var classifyGroup in dict)
                    {
                        var list = dishesList.Where(od => classifyGroup.Value.Select(x => x.Id).Contains(od.DishesId));
                        printTotalOrder.cartList.Clear();
                        printTotalOrder.cartList.AddRange(MapperUtil.GetMapper().Map<List<OrderDishesDto>, List<CartDishesDto>>(list.ToList()));
                        await SendTotalPrintAsync(item.DeviceName, printTotalOrder);
                    }

                }
                else
                {
                    // Without a class split, each line gets a ticket of its own.
                    foreach (var od in dishesList)
                    {
                        printTotalOrder.cartList.Clear();
                        printTotalOrder.cartList.Add(MapperUtil.GetMapper().Map<OrderDishesDto, CartDishesDto>(od));
                        await SendTotalPrintAsync(item.DeviceName, printTotalOrder);
                    }
                }
            }
            else
            {
                printTotalOrder.cartList.Clear();
                printTotalOrder.cartList.AddRange(MapperUtil.GetMapper().Map<List<OrderDishesDto>, List<CartDishesDto>>(dishesList));
                await SendTotalPrintAsync(item.DeviceName, printTotalOrder);
            }
        }

        /// <summary>
        /// An empty cart sends nothing. Otherwise the job is sent to the local print client with
        /// the total-order template and the printer name.
        /// </summary>
        private static async Task SendTotalPrintAsync(string deviceName, PrintTotalOrderDto printTotalOrder)
        {
            if(printTotalOrder.cartList.Any() == false)
            {
                return;
            }
            await new ClientHelper().PrintAsync(new
            {
                url = new
                {
                    type = "vue",
                    path = "/printTemplate/totalOrderTemplate"
                },
                name = deviceName,
                data = printTotalOrder
            }, "localhost");
        }
        /// <summary>
        /// 服务端发打印返回响应（前台打印）
        /// </summary>
        private static async Task SendForegroundPrintAsync(string deviceName, PrintTotalOrderDto printTotalOrder,TicketType ticketType)
        {
            if (printTotalOrder.cartList.Any() == false)
            {
                return;
            }
            // The template path is picked by ticket type. The settlement ticket has its own
            // template, and every other type, Fuwuyuan and pre-settlement included, uses the order
            // menu path.
            string url = "/print/orderMenu";
            switch (ticketType)
            {
                case TicketType.Fuwuyuan:
                    url = "/print/orderMenu";
                    break;
                case TicketType.SettlementTicket:
                    url = "/printTemplate/settleAccountsTemplate";
                    break;
                case TicketType.PreSettlementTicket:
                    url = "/print/orderMenu";
                    break;
            }
            await new ClientHelper().PrintAsync(new
            {
                url = new
                {
                    type = "vue",
                    path = url
                },
                name = deviceName,
                data = printTotalOrder
            }, "localhost");
        }
        //获取今天序列号
        private async Task<string> GetSerialNumber(OrderType orderType = OrderType.Foreground)
        {
            // Counts today's orders of the given type for the tenant. For example, 5 foreground
            // orders give "0005", while 5 quick orders give "0006" because quick orders add one.
            var count = await _repository.AsQueryable().Where(x => x.TenantId == YtSession<Guid>.TenantId).Where(x =>
                    x.CreationTime.Date
                    == DateTime.Now.Date).Where(x => x.OrderType == orderType)
                .CountAsync();
            if (orderType == OrderType.CustomPlaceAnOrder)
            {
                count += 1;
            }
            return count.ToString().PadLeft(4, '0');
        }
        //获取今天序列号
        private async Task<string> GetSerialNumberV2(OrderType orderType = OrderType.Foreground)
        {
            
            // The serial range comes from system settings, with 1 and 1000 used when a value is
            // missing.
            var serialMin = await _systemSettingService.GetAsync("SerialMin");
            var serialMax = await _systemSettingService.GetAsync("SerialMax");
            int min = serialMin.Value == null ? 1 : Convert.ToInt32(serialMin.Value);
            int max = serialMax.Value == null ? 1000 : Convert.ToInt32(serialMax.Value);
            // Takes today's latest order of this type by CreationTime and adds one to its
            // SerialNumber. A null result starts at 1, and a stored serial that is not a number
            // makes int.Parse throw.
            var item = await _repository.AsQueryable().Where(x => x.TenantId == YtSession<Guid>.TenantId).Where(x =>
                    x.CreationTime.Date
                    == DateTime.Now.Date).Where(x => x.OrderType == orderType).OrderByDescending(x => x.CreationTime)
                .FirstAsync();
            int newNo = (item == null ? 0 : int.Parse(item.SerialNumber)) + 1 ;
            // Above the range wraps to min and below it is lifted to min. For example, min 1, max
            // 1000 and last "1000" give "0001", while min 50 and last "0010" give "0050".
            if (newNo > max)
            { 
                return min.ToString().PadLeft(4, '0');
            }
            if (newNo < min)
            {
                return min.ToString().PadLeft(4, '0');
            }
            return newNo.ToString().PadLeft(4, '0');
        }

        /// <summary>
        /// 修改订单号
        /// </summary>
        public async Task<bool> SetOrderCustomNo(SetOrderCustomNoDto dto)
        {
            var order = await GetInfoAsync(dto.OrderNo);
            // The custom number can be changed only while the order is Ordering or Partial.
            if (order.Status != OrderStatus.Ordering && order.Status != OrderStatus.Partial)
            {
                throw new CustomException("状态不正确");
            }

            order.CustomNo = dto.CustomNo;
            return await _repository.UpdateAsync(order);
        }

        /// <summary>
        /// 整单退菜
        /// </summary>
        public async Task<bool> BackoutOrderAsync(BackoutOrderDto dto)
        {
            var order = await _repository.GetInfoById(dto.OrderNo);
            if (order.Status is not OrderStatus.Ordering) throw new CustomException("状态不正确");
            // Every row not yet returned is returned: its price moves to RefundAmount and
            // DishesPrice becomes zero.
            var list = order.Dishes.Where(x => !x.IsReturn).ToList();
            foreach (var item in list)
            {
                item.IsReturn = true;
                item.RefundAmount = item.DishesPrice;
                item.DishesPrice = decimal.Zero;

                item.IsSync = false;
            }
            var result = await _orderDishesRepository.UpdateRangeAsync(list);
            if (result)
            {
                // After the rows are saved, every dish is returned, so CancelOrderAsync's check
                // passes and the order is cancelled with the given remark. The result reported is
                // the dish update's, not the cancellation's.
                await this.CancelOrderAsync(dto.OrderNo, dto.Remark);
            }
            return result;
        }

        /// <summary>
        /// 设置点菜的核验券数据
        /// </summary>
        /// <param name="orderDishesId"></param>
        /// <param name="couponVerifyId"></param>
        /// <param name="platformType"></param>
        /// <returns></returns>
        public async Task<bool> SetOrderDishesGroupCoupons(Guid orderDishesId, string couponVerifyId, Common.Enums.ExternalPlatformType platformType)
        {
            // Sets the verification id and platform on one row. The row must exist, or the
            // assignment throws, and the method returns true otherwise.
            var orderDish = await _orderDishesRepository.GetFirstAsync(x => x.Id == orderDishesId);
            orderDish.GroupCouponVerifyId = couponVerifyId;
            orderDish.GroupPlatformType = platformType;
            await _orderDishesRepository.UpdateAsync(orderDish);
            return true;
        }
    }
}
