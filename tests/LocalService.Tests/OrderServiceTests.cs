/*
 * Drives the order services on providers from AppServices.SignedIn() through an order's life:
 * opening, changing dishes, settling, coupons, management, the operation log, the stash and
 * calling. Each test builds its own provider and, through MasterDataAsync, two fresh tables and
 * two dishes. It then opens orders with OpenAsync from lines that Lines builds the way the POS
 * sends them. Print checks use a printer set up by PrinterAsync and read the lines it logs through
 * StandIns.PosLogAsync; TicketsAsync turns those lines into templates, and Value reads them
 * attribute by attribute. Refusals are checked by the exact text of the CustomException, and
 * member balances by searching for the seeded member through IMemberService.
 */
using Common;
using Common.Enums;
using Entitys;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Repository;
using Services.Dto;
using Services.Dto.CustomPrintTemplate;
using Services.Dto.DiningTable;
using Services.Dto.Dishes;
using Services.Dto.DishesSaleQuantity;
using Services.Dto.OrderManage;
using Services.Dto.OrderOperation;
using Services.Dto.Orders;
using Services.Dto.OrderStash;
using Services.Dto.Payment;
using Services.Dto.SystemSetting;
using Services.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LocalService.Tests
{
    /// <summary>
    /// Orders: open, change, settle, group-buy coupons, management, operation log, stash, calling (S11–S18).
    /// </summary>
    public class OrderServiceTests
    {
        /// <summary>Seeded member 张三 (phone 13800000001).</summary>
        private static readonly Guid _member = Guid.Parse("7a3c1e52-0000-4000-8000-00000000b001");

        // S11
        [Fact]
        public async Task Open_TableJointAndQuickOrders()
        {
            // A fresh signed-in provider for this test; the operator name later expected in logs
            // and on orders is 管理员.
            var provider = AppServices.SignedIn();
            // Only A1 is used here, but both tables and both dishes are still synced.
            var (a1, _, _, _) = await MasterDataAsync(provider);
            var orders = provider.GetService<IOrderService>();
            var tables = provider.GetService<IDiningTableService>();

            // SubmitAsync returns the new order number, which the other calls take as their key.
            var no = await orders.SubmitAsync(new SubmitOrderDto { DiningTableId = a1, ActualNumberDiners = 3, Remark = "靠窗" });
            var order = await orders.GetInfoAsync(no);
            // Table orders open as Foreground with status Ordering and keep the diners count and
            // the remark.
            Assert.Equal((a1, OrderStatus.Ordering, OrderType.Foreground, 3, "靠窗"), (order.DiningTableId.Value, order.Status, order.OrderType, order.ActualNumberDiners, order.Remark));
            // An order with no dishes leaves the table in TableOccupancy. Once dishes are ordered
            // the table shows TableFrozen, as in Change_AddDiscountReturnGivePackageUrgeAndTable.
            Assert.Equal(DiningTableStatus.TableOccupancy, await tables.GetDiningTableStatus(a1));
            // Opening writes exactly one operation row: type Start, text 开台, written by the
            // signed-in operator.
            var log = Assert.Single(await provider.GetService<OrderOperationRepository>().GetListAsync());
            Assert.Equal((no, OrderOperationType.Start, "开台", "管理员"), (log.OrderNo, log.Type, log.Content, log.CreateBy));

            // 并台：同一桌再开一单
            await orders.JoinTableOrderSubmitAsync(new SubmitOrderDto { DiningTableId = a1, ActualNumberDiners = 2 });
            // A joint order is a second Ordering order on the same table, which plain SubmitAsync
            // refuses in the next test.
            Assert.Equal(new[] { OrderStatus.Ordering, OrderStatus.Ordering }, (await provider.GetService<OrderInfoRepository>().GetListAsync(x => x.DiningTableId == a1)).Select(x => x.Status));

            // 快餐：绑定以商户为 Id 的桌台，未结账前取回同一单
            var quick = await orders.SubmitQuickAsync();
            // The quick order's table id is the tenant id, and its serial number starts at 0001.
            Assert.Equal((YtSession<Guid>.TenantId, "0001"), (quick.DiningTableId, quick.SerialNumber));
            // That table record exists once the quick order is open.
            Assert.NotNull(await tables.GetInfoAsync(quick.DiningTableId));
            // Quick orders get type CustomPlaceAnOrder, not Foreground.
            Assert.Equal(OrderType.CustomPlaceAnOrder, (await orders.GetInfoAsync(quick.OrderNo)).OrderType);
            // While the quick order is unpaid, asking again returns the same order instead of
            // opening another.
            Assert.Equal(quick.OrderNo, (await orders.SubmitQuickAsync()).OrderNo);
        }

        [Fact]
        public async Task Open_RefusedWhileTableHasOpenOrder()
        {
            var provider = AppServices.SignedIn();
            var (a1, _, _, _) = await MasterDataAsync(provider);
            var orders = provider.GetService<IOrderService>();
            await orders.SubmitAsync(new SubmitOrderDto { DiningTableId = a1 });

            // A second plain opening on a table that already has an open order is refused.
            var ex = await Assert.ThrowsAsync<CustomException>(() => orders.SubmitAsync(new SubmitOrderDto { DiningTableId = a1 }));
            Assert.Equal("检测到有未结算的订单，请先完成结算或撤单！", ex.Message);
            // After the refusal, the table reads TableFrozen and still only one order exists, so
            // the second attempt wrote nothing.
            Assert.Equal(DiningTableStatus.TableFrozen, await provider.GetService<IDiningTableService>().GetDiningTableStatus(a1));
            Assert.Single(await provider.GetService<OrderInfoRepository>().GetListAsync());
        }

        // S12 add, discount, return, give, cancel package, cross dishes, urge, change table
        [Fact]
        public async Task Change_AddDiscountReturnGivePackageUrgeAndTable()
        {
            var provider = AppServices.SignedIn();
            var (a1, a2, chicken, cucumber) = await MasterDataAsync(provider);
            // A printer with templates for withdraw, urge and transfer tickets; its name filters
            // the print log later.
            var printer = await PrinterAsync(provider, TicketType.Withdraw, TicketType.Urge, TicketType.Transfer);
            var orders = provider.GetService<IOrderService>();
            var tables = provider.GetService<IDiningTableService>();
            // Three chicken lines at 38 and one cucumber line at 12; the cucumber line is marked
            // as a package.
            var lines = Lines(chicken, 3).Concat(Lines(cucumber, 1)).ToList();
            lines[3].IsPackage = true;
            var no = await OpenAsync(provider, a1, lines);
            // Re-reads the raw rows on each call, so every assertion sees the latest state.
            Task<List<OrderDishes>> Rows() => orders.GetOrderDishesOriginalAsync(no);
            Assert.Equal(new[] { 12m, 38m, 38m, 38m }, (await Rows()).Select(x => x.DishesPrice).OrderBy(x => x));
            // Adding dishes marks the order as purchased and freezes the table.
            Assert.True((await orders.GetInfoAsync(no)).IsPurchase);
            Assert.Equal(DiningTableStatus.TableFrozen, await tables.GetDiningTableStatus(a1));

            // Discount type 1 at value 80 with an after-price of 30.4 (38 × 80% = 30.4) lands on
            // exactly one chicken row.
            Assert.True(await orders.SetDishesDiscountAsync(new DishesDiscountParamDto { OrderNo = no, DishesId = chicken.Id, DiscountType = 1, DiscountValue = 80, DiscountAfterValue = 30.4m }));
            var discounted = Assert.Single(await Rows(), x => x.DiscountType == 1);
            Assert.Equal((chicken.Id, 80m, 30.4m), (discounted.DishesId, discounted.DiscountValue, discounted.DishesPrice));
            // Cancelling the discount resets the type and value to 0 and restores the price of 38
            // on that same row.
            Assert.True(await orders.CancelDishesDiscountAsync(new OrderBaseDto { OrderNo = no, DishesId = chicken.Id }));
            var undone = (await Rows()).Single(x => x.Id == discounted.Id);
            Assert.Equal((0, 0m, 38m), (undone.DiscountType, undone.DiscountValue, undone.DishesPrice));

            // Returning one by row id keeps the row, sets its price to 0 and moves the 38 it cost
            // into RefundAmount.
            Assert.True(await orders.ReturnDishesAsync(new ReturnDishesDto { OrderNo = no, OrderDishesId = discounted.Id, Count = 1 }));
            var returned = Assert.Single(await Rows(), x => x.IsReturn);
            Assert.Equal((discounted.Id, 38m, 0m), (returned.Id, returned.RefundAmount, returned.DishesPrice));
            // one more from the group takes a row not yet returned
            Assert.True(await orders.ReturnDishesAsync(new ReturnDishesDto { OrderNo = no, OrderDishesGroup = chicken.Id.ToString(), Count = 1 }));
            // Two chicken rows are now returned, at 38 each.
            Assert.Equal(new[] { 38m, 38m }, (await Rows()).Where(x => x.IsReturn).Select(x => x.RefundAmount));
            // Giving away one cucumber by group marks that row IsGive.
            Assert.True(await orders.SetIsGiveAsync(new SetDishesIsGiveDto { OrderNo = no, OrderDishesGroup = cucumber.Id.ToString(), Count = 1 }));
            Assert.Equal(cucumber.Id, Assert.Single(await Rows(), x => x.IsGive).DishesId);
            // Cancelling the package clears IsPackage from every row.
            Assert.True(await orders.CancelPackageAsync(new OrderBaseDto { OrderNo = no, DishesId = cucumber.Id }));
            Assert.DoesNotContain(await Rows(), x => x.IsPackage);
            Assert.True(await orders.SetCrossDishesStatusAsync(no, true));
            // Crossing sets the flag on each row that is not returned and leaves the returned rows
            // unset.
            Assert.All(await orders.GetOrderDishesAsync(no), x => Assert.Equal(!x.IsReturn, x.IsCrossDishes));
            // 只剩一份宫保鸡丁计价
            Assert.Equal(38m, (await orders.GetOrderInfoAsync(no)).BillAmount);
            // The unsettled total over open orders matches, because this is the only open order in
            // this provider.
            Assert.Equal(38m, (await orders.GetSettleAccountInfoAsync()).UnsettledAmount);

            Assert.True(await orders.UrgeAsync(new OrderBaseDto { OrderNo = no, DishesId = chicken.Id }));
            // Moving the order to its own table A1 is refused because A1 is not idle.
            Assert.Equal("仅允许转移至空闲桌台！", (await Assert.ThrowsAsync<CustomException>(() => orders.ChangeTableIdAsync(no, a1))).Message);
            Assert.True(await orders.ChangeTableIdAsync(no, a2));
            Assert.Equal(a2, (await orders.GetInfoAsync(no)).DiningTableId);
            // After the move, A1 is idle and A2 holds the frozen state.
            Assert.Equal((DiningTableStatus.TableIdle, DiningTableStatus.TableFrozen), (await tables.GetDiningTableStatus(a1), await tables.GetDiningTableStatus(a2)));

            // 两张退菜单、催菜单到后厨，转台单前台后厨各一张
            var tickets = await TicketsAsync(printer, 5);
            // The ticket types are compared as ints after sorting, so their print order does not
            // matter.
            Assert.Equal(new[] { 6, 6, 11, 11, 12 }, tickets.Select(x => x.TicketType).OrderBy(x => x));
            // Every ticket carries the order number in its ddh attribute.
            Assert.All(tickets, x => Assert.Equal(no, Value(x, "ddh")));
            // The type-12 ticket lists only the urged chicken, and both type-6 tickets show the
            // new table A2 in zh.
            Assert.Equal("宫保鸡丁", tickets.Single(x => x.TicketType == 12).Dishes.Single().cpm);
            Assert.All(tickets.Where(x => x.TicketType == 6), x => Assert.Equal("A2", Value(x, "zh")));
        }

        // S12 custom no., clear dishes, move a dish, merge orders, set member
        [Fact]
        public async Task Change_CustomNoClearMoveMergeAndMember()
        {
            var provider = AppServices.SignedIn();
            var (a1, a2, chicken, cucumber) = await MasterDataAsync(provider);
            var orders = provider.GetService<IOrderService>();
            var tables = provider.GetService<IDiningTableService>();

            // A quick order holding two cucumber lines.
            var quick = await orders.SubmitQuickAsync();
            await orders.BatchAddDishesAsync(new AddDishesDto { OrderNo = quick.OrderNo, Dishes = Lines(cucumber, 2).ToList() });
            Assert.True(await orders.SetOrderCustomNo(new SetOrderCustomNoDto { OrderNo = quick.OrderNo, CustomNo = "A88" }));
            // The custom number is kept; SubmitQuickAsync hands back the same open quick order
            // with it.
            Assert.Equal("A88", (await orders.SubmitQuickAsync()).CustomNo);
            Assert.True(await orders.ClearDishesAsync(quick.OrderNo));
            // Clearing empties the quick order's dishes; for a table order it is refused below.
            Assert.Empty(await orders.GetOrderDishesAsync(quick.OrderNo));

            var from = await OpenAsync(provider, a1, Lines(chicken, 2));
            var to = await OpenAsync(provider, a2, Lines(cucumber, 1));
            Assert.Equal("仅允许快餐点餐类型订单清空购物车!", (await Assert.ThrowsAsync<CustomException>(() => orders.ClearDishesAsync(from))).Message);
            // The first raw row of the source order is the row that gets moved.
            var moved = (await orders.GetOrderDishesOriginalAsync(from))[0];
            // Moving Count 1 by row id keeps the same row id on the target order.
            Assert.True(await orders.ChangeOneDishesToNewOrderAsync(new DishesChangeOrderBaseDto { OrderNo = from, ToOrderNo = to, OrderDishesId = moved.Id, Count = 1 }));
            Assert.Contains(await orders.GetOrderDishesOriginalAsync(to), x => x.Id == moved.Id);
            Assert.Single(await orders.GetOrderDishesOriginalAsync(from));

            // Merging cancels the source order and leaves it with no dishes.
            Assert.True(await orders.MergeOrderAsync(new MergeOrderDto { OrderNo = from, ToOrderNo = to }));
            var merged = await orders.GetInfoAsync(from);
            Assert.Equal(OrderStatus.Cancelled, merged.Status);
            Assert.Empty(merged.Dishes);
            // The target now holds 3 rows: its own cucumber, the moved chicken and the last
            // chicken merged in.
            Assert.Equal(3, (await orders.GetInfoAsync(to)).Dishes.Count);
            // The source table A1 becomes idle, and A2 stays frozen.
            Assert.Equal((DiningTableStatus.TableIdle, DiningTableStatus.TableFrozen), (await tables.GetDiningTableStatus(a1), await tables.GetDiningTableStatus(a2)));

            // 设会员：菜品改按会员价
            Assert.True(await orders.SetOrderMemberAsync(new SetOrderMemberDto { OrderNo = to, MemberId = _member, MemberName = "张三" }));
            // Setting the member records the member's id and name on the order.
            var member = await orders.GetInfoAsync(to);
            Assert.Equal((_member, "张三"), (member.MemberId.Value, member.MemberName));
            // Prices switch to member prices: 35 for each chicken and 10 for the cucumber.
            Assert.Equal(new[] { 10m, 35m, 35m }, member.Dishes.Select(x => x.DishesPrice).OrderBy(x => x));
            Assert.All(member.Dishes, x => Assert.True(x.IsMemberPrice));
            // A member order refuses to take in another order, here the quick order that is still
            // open.
            Assert.Equal("使用会员后不支持并台！", (await Assert.ThrowsAsync<CustomException>(() => orders.MergeOrderAsync(new MergeOrderDto { OrderNo = quick.OrderNo, ToOrderNo = to }))).Message);
        }

        // S13 pre-settlement, cash settlement, payment status, settlement ticket
        [Fact]
        public async Task Settle_CashWithTicketsAndPaymentStatus()
        {
            var provider = AppServices.SignedIn();
            var (a1, _, chicken, _) = await MasterDataAsync(provider);
            // A printer with pre-settlement and settlement templates.
            var printer = await PrinterAsync(provider, TicketType.PreSettlementTicket, TicketType.SettlementTicket);
            var orders = provider.GetService<IOrderService>();
            var no = await OpenAsync(provider, a1, Lines(chicken, 1));

            // Pre-settlement does not count as paid, as the next check shows.
            Assert.True(await orders.PreSettlementAsync(new OrderBaseDto { OrderNo = no }));
            Assert.False(await orders.CheckPaymentStatusAsync(no));
            // 36.66 paid plus a 1.34 discount covers the 38 bill. With IsPrintSettlementTicket
            // false, settling prints no settlement ticket here.
            Assert.True(await orders.SettlementAsync(new OrderSettlementDto { OrderNo = no, PayMethod = 2, PaidAmount = 36.66m, DiscountAmount = 1.34m, IsPrintSettlementTicket = false }));
            var order = await orders.GetInfoAsync(no);
            // With PayMethod 2, the whole 36.66 is recorded as CashPaidAmount, and 管理员 is recorded
            // as the cashier.
            Assert.Equal((OrderStatus.Paid, 36.66m, 36.66m, 1.34m, "管理员"), (order.Status, order.PaidAmount, order.CashPaidAmount, order.DiscountAmount, order.CashierEmployeeName));
            Assert.NotNull(order.PaidDate);
            Assert.True(await orders.CheckPaymentStatusAsync(no));
            // Settling frees the table.
            Assert.Equal(DiningTableStatus.TableIdle, await provider.GetService<IDiningTableService>().GetDiningTableStatus(a1));
            // Exactly one payment line with the text -1,36.66 is logged.
            Assert.Single(await StandIns.PosLogAsync("payment", x => x == "-1,36.66", 1));

            // The settlement ticket printed on request is the second of the two tickets waited for
            // next.
            Assert.True(await orders.PrintSettlementTicketAsync(new OrderBaseDto { OrderNo = no }));
            var tickets = await TicketsAsync(printer, 2);
            // The tickets are expected in the order they were logged, and both carry the order
            // number.
            Assert.Equal(new[] { (2, no), (1, no) }, tickets.Select(x => (x.TicketType, Value(x, "ddh"))));
            // The paid amount on the settlement ticket prints as 36.66.
            Assert.Equal("36.66", Value(tickets[1], "sfje"));
        }

        // S13 member balance and custom method
        [Fact]
        public async Task Settle_MemberBalanceAndCustomMethodMoveCloudBalance()
        {
            var provider = AppServices.SignedIn();
            var (a1, _, chicken, _) = await MasterDataAsync(provider);
            var orders = provider.GetService<IOrderService>();
            // The member balance before any settlement, read through the member search.
            var before = await BalanceAsync(provider);
            var no = await OpenAsync(provider, a1, Lines(chicken, 1));

            // 余额不足：不结账、不扣款
            var ex = await Assert.ThrowsAsync<CustomException>(() => orders.SettlementAsync(new OrderSettlementDto { OrderNo = no, PayMethod = 3, MemberId = _member, MemberPaidAmount = before + 1 }));
            Assert.Equal("会员余额不足", ex.Message);
            // The refusal leaves the order open and the balance unchanged, so the check comes
            // before any deduction.
            Assert.Equal(OrderStatus.Ordering, (await orders.GetInfoAsync(no)).Status);
            Assert.Equal(before, await BalanceAsync(provider));

            // PayMethod 100 splits the 38 bill into 10 custom and 28 from the member balance.
            Assert.True(await orders.SettlementAsync(new OrderSettlementDto { OrderNo = no, PayMethod = 100, PaidAmount = 10, MemberId = _member, MemberPaidAmount = 28 }));
            var order = await orders.GetInfoAsync(no);
            // The 10 is stored as CustomPaidAmount and the 28 as MemberPaidAmount.
            Assert.Equal((OrderStatus.Paid, 10m, 28m, _member), (order.Status, order.CustomPaidAmount, order.MemberPaidAmount, order.MemberId.Value));
            // Only the member part leaves the balance: before − 28.
            Assert.Equal(before - 28, await BalanceAsync(provider));
        }

        // S13 quick settlement
        [Fact]
        public async Task Settle_QuickWritesPaidQuickOrder()
        {
            var provider = AppServices.SignedIn();
            // Quick settlement with no order number writes one paid quick order directly.
            Assert.True(await provider.GetService<IOrderService>().QuickSettlementAsync(new OrderSettlementDto { PayMethod = 2, PaidAmount = 25, InvoiceStatus = true }));
            var order = Assert.Single(await provider.GetService<OrderInfoRepository>().GetListAsync());
            // That order has type CustomPlaceAnOrder, serial 0001, the session tenant and the
            // invoice flag from the request.
            Assert.Equal((OrderStatus.Paid, OrderType.CustomPlaceAnOrder, 25m, 2, true, "0001", YtSession<Guid>.TenantId), (order.Status, order.OrderType, order.PaidAmount, order.PayMethod, order.InvoiceStatus, order.SerialNumber, order.TenantId));
            Assert.NotNull(order.PaidDate);
        }

        // S13 cancel order, backout
        [Fact]
        public async Task Settle_CancelEmptyOrderAndBackoutOrderedOne()
        {
            var provider = AppServices.SignedIn();
            var (a1, a2, chicken, _) = await MasterDataAsync(provider);
            var orders = provider.GetService<IOrderService>();
            var tables = provider.GetService<IDiningTableService>();

            var empty = await orders.SubmitAsync(new SubmitOrderDto { DiningTableId = a1 });
            // An order with no dishes can be cancelled, and the reason is stored as its remark.
            Assert.True(await orders.CancelOrderAsync(empty, "客人离开"));
            var cancelled = await orders.GetInfoAsync(empty);
            Assert.Equal((OrderStatus.Cancelled, "客人离开"), (cancelled.Status, cancelled.Remark));
            Assert.NotNull(cancelled.CancelDate);
            // Cancelling frees the table.
            Assert.Equal(DiningTableStatus.TableIdle, await tables.GetDiningTableStatus(a1));

            var ordered = await OpenAsync(provider, a2, Lines(chicken, 2));
            // Once dishes are ordered, cancelling is refused and backout has to be used instead.
            Assert.Equal("已下单无法撤台!", (await Assert.ThrowsAsync<CustomException>(() => orders.CancelOrderAsync(ordered))).Message);
            Assert.True(await orders.BackoutOrderAsync(new BackoutOrderDto { OrderNo = ordered, Remark = "整单退" }));
            var backout = await orders.GetInfoAsync(ordered);
            Assert.Equal((OrderStatus.Cancelled, "整单退"), (backout.Status, backout.Remark));
            // Backout returns both chicken rows, each with price 0 and RefundAmount 38.
            Assert.Equal(2, backout.Dishes.Count(x => x.IsReturn && x.RefundAmount == 38 && x.DishesPrice == 0));
            // Backout frees table A2 as well.
            Assert.Equal(DiningTableStatus.TableIdle, await tables.GetDiningTableStatus(a2));
        }

        [Fact]
        public async Task Settle_PaidOrderRefusesSettlementAndChanges()
        {
            var provider = AppServices.SignedIn();
            var (a1, _, chicken, _) = await MasterDataAsync(provider);
            var orders = provider.GetService<IOrderService>();
            var no = await OpenAsync(provider, a1, Lines(chicken, 1));
            // The settlement ticket is refused while the order is still Ordering.
            Assert.Equal("状态不正确", (await Assert.ThrowsAsync<CustomException>(() => orders.PrintSettlementTicketAsync(new OrderBaseDto { OrderNo = no }))).Message);
            await orders.SettlementAsync(new OrderSettlementDto { OrderNo = no, PayMethod = 2, PaidAmount = 38 });

            // Settling a paid order again fails with its own message rather than 状态不正确.
            Assert.Equal("您已完成了结算！", (await Assert.ThrowsAsync<CustomException>(() => orders.SettlementAsync(new OrderSettlementDto { OrderNo = no, PayMethod = 2, PaidAmount = 1 }))).Message);
            // Every other change on the paid order fails with 状态不正确.
            foreach (var change in new Func<Task>[]
            {
                () => orders.PreSettlementAsync(new OrderBaseDto { OrderNo = no }),
                () => orders.BatchAddDishesAsync(new AddDishesDto { OrderNo = no, Dishes = Lines(chicken, 1).ToList() }),
                () => orders.ReturnDishesAsync(new ReturnDishesDto { OrderNo = no, OrderDishesGroup = chicken.Id.ToString() }),
                () => orders.CancelOrderAsync(no),
                () => orders.BackoutOrderAsync(new BackoutOrderDto { OrderNo = no }),
            })
            {
                Assert.Equal("状态不正确", (await Assert.ThrowsAsync<CustomException>(change)).Message);
            }
            var order = await orders.GetInfoAsync(no);
            // After all the refusals, the paid order keeps its status, its amount and its one
            // unreturned row.
            Assert.Equal((OrderStatus.Paid, 38m), (order.Status, order.PaidAmount));
            Assert.False(Assert.Single(order.Dishes).IsReturn);
        }

        [Fact]
        public async Task AddDishes_RefusedBeyondSoldOutCount()
        {
            var provider = AppServices.SignedIn();
            var (a1, _, chicken, _) = await MasterDataAsync(provider);
            var orders = provider.GetService<IOrderService>();
            // At most 2 chicken may be sold, and one goes on the order right away.
            await provider.GetService<IDishesSaleQuantityService>().SetCountAsync(new SettingDishesSaleQuantityDto { DishesId = chicken.Id, Count = 2 });
            var no = await OpenAsync(provider, a1, Lines(chicken, 1));
            // 列菜时算出剩余 1 份
            await provider.GetService<IDishesService>().GetListAsync(null, null, null);

            // Two more would exceed the one left, so the whole batch is refused, and the message
            // names the limit.
            var ex = await Assert.ThrowsAsync<CustomException>(() => orders.BatchAddDishesAsync(new AddDishesDto { OrderNo = no, Dishes = Lines(chicken, 2).ToList() }));
            Assert.Equal("宫保鸡丁 超出最大可下单数量，最大下单数量为1", ex.Message);
            // The refused batch adds no row.
            Assert.Single(await orders.GetOrderDishesOriginalAsync(no));
            Assert.True(await orders.BatchAddDishesAsync(new AddDishesDto { OrderNo = no, Dishes = Lines(chicken, 1).ToList() }));
            // One more fits within the limit, giving two rows.
            Assert.Equal(2, (await orders.GetOrderDishesOriginalAsync(no)).Count);
        }

        // S14
        [Fact]
        public async Task GroupCoupon_SetAndCancelOnOrderDish()
        {
            var provider = AppServices.SignedIn();
            var (a1, _, chicken, _) = await MasterDataAsync(provider);
            var orders = provider.GetService<IOrderService>();
            var no = await OpenAsync(provider, a1, Lines(chicken, 1));
            var row = Assert.Single(await orders.GetOrderDishesOriginalAsync(no));

            // Binds verify id V100 and the 小程序 platform to the single row.
            Assert.True(await orders.SetOrderDishesGroupCoupons(row.Id, "V100", ExternalPlatformType.小程序));
            row = Assert.Single(await orders.GetOrderDishesOriginalAsync(no));
            Assert.Equal(("V100", ExternalPlatformType.小程序), (row.GroupCouponVerifyId, row.GroupPlatformType));
            Assert.True(await orders.CancelOrderDishesGroupCoupons("V100"));
            row = Assert.Single(await orders.GetOrderDishesOriginalAsync(no));
            // Cancelling by verify id resets the id to "" and the platform to PriteDor.
            Assert.Equal(("", ExternalPlatformType.PriteDor), (row.GroupCouponVerifyId, row.GroupPlatformType));
            // With no row left on V100, a second cancel returns false.
            Assert.False(await orders.CancelOrderDishesGroupCoupons("V100"));
        }

        // S12 rule: an amount discount (type 0) sells the dish at its value; a value of 0 is no discount
        [Fact]
        public void AmountDiscountSellsAtItsValue()
        {
            var dish = new OrderDishesDto { OriginalPrice = 38, DiscountType = 0, DiscountValue = 30 };
            // CalculatePrice works on the DTO alone, so this check needs no provider.
            Assert.Equal(30m, dish.CalculatePrice());
            dish.DiscountValue = 0;
            Assert.Equal(38m, dish.CalculatePrice());
        }

        // S11 a temporary dish ordered at the front desk prints one ticket on its own printer
        [Fact]
        public async Task Open_TemporaryDishPrintsOnceOnItsPrinter()
        {
            var provider = AppServices.SignedIn();
            var (a1, _, _, _) = await MasterDataAsync(provider);
            var devices = provider.GetService<IPrintDeviceService>();
            var name = "P" + Guid.NewGuid().ToString("N");
            // Version 0 and no templates, unlike the printer that PrinterAsync sets up.
            await devices.AddAsync(new PrintDeviceDto { Name = name, DisplayName = name, DeviceType = PrintDeviceType.Receipt, Width = 80, Height = 100, Version = 0 });
            var printer = (await devices.GetListAsync()).Single(x => x.Name == name);
            // Every purpose rule of the new printer is turned on.
            foreach (var rule in printer.PurposeTactics)
            {
                await provider.GetService<IPrintDevicePurposeTacticsService>().SetStatusAsync(new PrintDevicePurposeStatusSettingDto { Id = rule.Id.Value, Status = true });
            }
            // A fixed prefix with a random tail gives a dish id that none of the synced dishes
            // has.
            var soup = Guid.Parse("11111111-0000-4000-8000-" + Guid.NewGuid().ToString("N").Substring(0, 12));
            // Two lines of that dish, each naming the printer directly through PrintDeviceId.
            var lines = Enumerable.Range(0, 2).Select(_ => new OrderDishesDto { DishesId = soup, DishesName = "时价汤", DishesPrice = 20, OriginalPrice = 20, OrderDishesGroup = soup.ToString(), PrintDeviceId = printer.Id }).ToList();
            await OpenAsync(provider, a1, lines);

            // The two lines are expected to produce a single print line on this printer.
            Assert.Single(await StandIns.PosLogAsync("print", x => x.Contains(name), 2));
        }

        // S15 list with filters, statistics, detail, invoice status
        [Fact]
        public async Task Manage_ListStatisticsDetailAndInvoice()
        {
            var provider = AppServices.SignedIn();
            var (a1, a2, chicken, cucumber) = await MasterDataAsync(provider);
            var orders = provider.GetService<IOrderService>();
            var manage = provider.GetService<IOrderManageService>();
            // The paid order's bill is 38 + 2 × 12 = 62, and it is settled for 60.
            var paid = await OpenAsync(provider, a1, Lines(chicken, 1).Concat(Lines(cucumber, 2)));
            await orders.SettlementAsync(new OrderSettlementDto { OrderNo = paid, PayMethod = 2, PaidAmount = 60 });
            var open = await OpenAsync(provider, a2, Lines(chicken, 1));

            // Only the paid order is listed under status Paid.
            var listed = Assert.Single(await manage.GetListAsync(new OrderRequestDto { Status = OrderStatus.Paid }));
            Assert.Equal((paid, "A1", 62m, 60m), (listed.OrderNo, listed.DiningTableName, listed.BillAmount, listed.PaidAmount));
            // The dishes are grouped with counts, and the cucumber comes first.
            Assert.Equal(new[] { ("拍黄瓜", 2), ("宫保鸡丁", 1) }, listed.Dishes.Select(x => (x.DishesName, x.Count)));
            // Searching for the table keyword A1 finds the paid order.
            Assert.Equal(paid, Assert.Single(await manage.GetListAsync(new OrderRequestDto { KeywordType = OrderKeywordType.DiningTable, Keyword = "A1" })).OrderNo);
            // 未结账的订单不在订单管理列表中
            Assert.Empty(await manage.GetListAsync(new OrderRequestDto { KeywordType = OrderKeywordType.DiningTable, Keyword = "A2" }));
            // The remark and the creation time are changed directly in the repository.
            var row = await provider.GetService<OrderInfoRepository>().GetInfoById(paid);
            row.Remark = "生日";
            row.CreationTime = DateTime.Now.AddDays(-1);
            await provider.GetService<OrderInfoRepository>().UpdateAsync(row);
            // The remark search finds the order by its new remark.
            Assert.Equal(paid, Assert.Single(await manage.GetListAsync(new OrderRequestDto { KeywordType = OrderKeywordType.Remark, Keyword = "生日" })).OrderNo);
            // Filtering by settle time within ±1 hour still finds the order although CreationTime
            // was moved a day back, so this filter goes by the settle time.
            Assert.Equal(paid, Assert.Single(await manage.GetListAsync(new OrderRequestDto { DateType = OrderDateType.SettleTime, StartDate = DateTime.Now.AddHours(-1), EndDate = DateTime.Now.AddHours(1) })).OrderNo);

            var stats = await manage.OrderDataStatisticsAsync(new OrderRequestDto { Status = OrderStatus.Paid });
            // The statistics show 1 order, 60 paid and 62 owed.
            Assert.Equal((1, 60m, 62m), (stats.TotalOrderCount, stats.TotalPaidAmount, stats.TotalNeedPaidAmount));

            var detail = await manage.GetAsync(paid);
            // The detail shows 3 rows and a single operation row, 开台.
            Assert.Equal((OrderStatus.Paid, 3), (detail.Status, detail.Dishes.Count));
            Assert.Equal("开台", Assert.Single(detail.OrderOperation).Content);

            // Invoicing an unpaid order is refused.
            Assert.Equal("还未结算,请先结算后再操作！", (await Assert.ThrowsAsync<CustomException>(() => manage.SetInvoiceStatusAsync(new OrderInvoiceDto { OrderNo = open, InvoiceStatus = true }))).Message);
            Assert.True(await manage.SetInvoiceStatusAsync(new OrderInvoiceDto { OrderNo = paid, InvoiceStatus = true, InvoiceType = 2 }));
            var invoiced = await orders.GetInfoAsync(paid);
            // The paid order takes the invoice status, the invoice type and an invoice date.
            Assert.Equal((true, 2), (invoiced.InvoiceStatus, invoiced.InvoiceType));
            Assert.NotNull(invoiced.InvoiceDate);
        }

        // S15 refund, re-settle
        [Fact]
        public async Task Manage_RefundInCurrentShiftAndResettle()
        {
            var provider = AppServices.SignedIn();
            var (a1, a2, chicken, _) = await MasterDataAsync(provider);
            var orders = provider.GetService<IOrderService>();
            var manage = provider.GetService<IOrderManageService>();
            var early = await OpenAsync(provider, a1, Lines(chicken, 1));
            // Settled before any shift has started.
            await orders.SettlementAsync(new OrderSettlementDto { OrderNo = early, PayMethod = 2, PaidAmount = 38 });

            // 39 is more than the 38 paid, and this is refused before the shift check runs.
            Assert.Equal("退款金额超过实际支付金额，请确认后操作！", (await Assert.ThrowsAsync<CustomException>(() => manage.RefundOrderAsync(new RefundOrderDto { OrderNo = early, CustomRefundAmount = 39 }))).Message);
            // With no shift started, any refund is refused.
            Assert.Equal("尚未开班无法操作", (await Assert.ThrowsAsync<CustomException>(() => manage.RefundOrderAsync(new RefundOrderDto { OrderNo = early }))).Message);
            await provider.GetService<IWorkingRecordService>().WorkingAsync(new WorkingStartDto { WorkingShift = 1 });
            // After a shift starts, an order settled before it still cannot be refunded.
            Assert.Equal("非当前班次收款，无法操作！", (await Assert.ThrowsAsync<CustomException>(() => manage.RefundOrderAsync(new RefundOrderDto { OrderNo = early }))).Message);

            // 会员支付的单退款退回会员余额
            var before = await BalanceAsync(provider);
            var byMember = await OpenAsync(provider, a1, Lines(chicken, 1));
            // A new order, paid 38 from the member balance within the shift.
            await orders.SettlementAsync(new OrderSettlementDto { OrderNo = byMember, PayMethod = 3, MemberId = _member, MemberPaidAmount = 38 });
            Assert.Equal(before - 38, await BalanceAsync(provider));
            Assert.True(await manage.RefundOrderAsync(new RefundOrderDto { OrderNo = byMember, RefundReason = "菜品问题" }));
            var refunded = await orders.GetInfoAsync(byMember);
            // The refund marks the order Returned with RefundAmount 38, and the next line shows
            // the 38 back on the balance.
            Assert.Equal((OrderStatus.Returned, 38m), (refunded.Status, refunded.RefundAmount));
            Assert.Equal(before, await BalanceAsync(provider));

            // 反结账：回到点餐中，可再结
            var cash = await OpenAsync(provider, a2, Lines(chicken, 1));
            await orders.SettlementAsync(new OrderSettlementDto { OrderNo = cash, PayMethod = 2, PaidAmount = 38 });
            // ReturnAccountAsync reopens a settled cash order.
            Assert.True(await manage.ReturnAccountAsync(new ResettleDto { OrderNo = cash }));
            var reopened = await orders.GetInfoAsync(cash);
            Assert.Equal((OrderStatus.Ordering, true), (reopened.Status, reopened.IsResettle));
            // The paid amounts are zeroed, the 38 moves to RefundAmount, and IsSync is cleared, so
            // the order counts as unsynced again.
            Assert.Equal((0m, 0m, 38m, false), (reopened.PaidAmount, reopened.CashPaidAmount, reopened.RefundAmount, reopened.IsSync));
            // The table is frozen again.
            Assert.Equal(DiningTableStatus.TableFrozen, await provider.GetService<IDiningTableService>().GetDiningTableStatus(a2));
            // The reopened order can be settled again.
            Assert.True(await orders.SettlementAsync(new OrderSettlementDto { OrderNo = cash, PayMethod = 2, PaidAmount = 38 }));
        }

        // S16
        [Fact]
        public async Task OperationLog_WriteAndList()
        {
            var provider = AppServices.SignedIn();
            var (a1, _, chicken, _) = await MasterDataAsync(provider);
            var no = await OpenAsync(provider, a1, Lines(chicken, 1));
            await provider.GetService<IOrderService>().SettlementAsync(new OrderSettlementDto { OrderNo = no, PayMethod = 2, PaidAmount = 38 });
            var log = provider.GetService<IOrderOperationService>();

            // Writes a second log row with Device set to mobile.
            Assert.True(await log.WriteAsync(new OrderOperationWriteDto { OrderNo = no, Type = OrderOperationType.Start, Content = "结账", Device = "mobile" }));
            var list = await log.GetListAsync(new OrderOperationRequestDto());
            // With no filters, the rows come back in the order they were written.
            Assert.Equal(new[] { "开台", "结账" }, list.Select(x => x.Content));
            // Both rows show device pos and income 38, whatever the writer passed.
            Assert.All(list, x => Assert.Equal((no, "管理员", "pos", "38"), (x.OrderNo, x.CreateBy, x.Device, x.Income)));
        }

        // S17
        [Fact]
        public async Task Stash_SaveListTakeAndClear()
        {
            var provider = AppServices.SignedIn();
            var stash = provider.GetService<IOrderStashService>();
            // Each stash entry gets its own new id.
            Assert.True(await stash.SaveAsync(new OrderStashDto { Id = Guid.NewGuid(), Price = 38, CartList = "[宫保鸡丁]" }));
            Assert.True(await stash.SaveAsync(new OrderStashDto { Id = Guid.NewGuid(), Price = 12, CartList = "[拍黄瓜]" }));

            var list = await stash.GetListAsync();
            Assert.Equal(new[] { 12m, 38m }, list.Select(x => x.Price.Value).OrderBy(x => x));
            // Times come back as hh:mm:ss text.
            Assert.All(list, x => Assert.Matches(@"^\d\d:\d\d:\d\d$", x.Time));
            // Taking removes the entry with that id and leaves the other one.
            Assert.True(await stash.TakeAsync(list.Single(x => x.Price == 38).Id.Value));
            Assert.Equal("[拍黄瓜]", Assert.Single(await stash.GetListAsync()).CartList);
            // Clearing removes all the entries.
            Assert.True(await stash.ClearAsync());
            Assert.Empty(await stash.GetListAsync());
        }

        // S18
        [Fact]
        public async Task Call_ListSetStatusAndCallOut()
        {
            var provider = AppServices.SignedIn();
            var (_, _, chicken, _) = await MasterDataAsync(provider);
            var settings = provider.GetService<ISystemSettingService>();
            // A random start between 5000 and 8999, so the expected serials come from this test's
            // own settings; SerialMax 9999 leaves room for start+1.
            var serial = new Random().Next(5000, 9000);
            await settings.SaveOrUpdateAsync(new SystemSettingDto { Key = "SerialMin", Value = serial.ToString() });
            await settings.SaveOrUpdateAsync(new SystemSettingDto { Key = "SerialMax", Value = "9999" });
            // Each call-out is sent twice.
            await settings.SaveOrUpdateAsync(new SystemSettingDto { Key = "OrderCallFrequency", Value = "2" });
            var orders = provider.GetService<IOrderService>();
            var paid = new List<string>();
            // Two quick orders with one chicken each, both settled.
            for (var i = 0; i < 2; i++)
            {
                var quick = await orders.SubmitQuickAsync();
                await orders.BatchAddDishesAsync(new AddDishesDto { OrderNo = quick.OrderNo, Dishes = Lines(chicken, 1).ToList() });
                await orders.SettlementAsync(new OrderSettlementDto { OrderNo = quick.OrderNo, PayMethod = 2, PaidAmount = 38 });
                paid.Add(quick.OrderNo);
            }
            var calls = provider.GetService<IOrderCallService>();
            // List 0 holds both paid orders, with serials start and start+1.
            Assert.Equal(new[] { $"{serial}", $"{serial + 1}" }, (await calls.GetListAsync(0)).Select(x => x.SerialNumber));

            // 叫号按设置的次数到前台
            Assert.True(await calls.SetStatusAsync(paid[0], 1));
            Assert.Equal(1, (await orders.GetInfoAsync(paid[0])).CallStatus);
            // Two call lines with its serial, matching OrderCallFrequency 2.
            Assert.Equal(2, (await StandIns.PosLogAsync("call", x => x == $"{serial}", 2)).Count);
            Assert.Equal(paid[1], Assert.Single(await calls.GetListAsync(0)).OrderNo);
            Assert.Equal(paid[0], Assert.Single(await calls.GetListAsync(1)).OrderNo);

            // Calling out by serial number also sends two call lines.
            Assert.True(await calls.SearchCallAsync($"{serial + 1}"));
            Assert.Equal(2, (await StandIns.PosLogAsync("call", x => x == $"{serial + 1}", 2)).Count);
            // A second search for the same serial no longer finds it.
            Assert.Equal("没有找到对应的流水号", (await Assert.ThrowsAsync<CustomException>(() => calls.SearchCallAsync($"{serial + 1}"))).Message);
        }

        /// <summary>
        /// Tables A1, A2 and the dishes 宫保鸡丁 (38, member 35) and 拍黄瓜 (12, member 10), listed once so their sale counts are known.
        /// </summary>
        private static async Task<(Guid A1, Guid A2, DishesDto Chicken, DishesDto Cucumber)> MasterDataAsync(ServiceProvider provider)
        {
            var tables = provider.GetService<IDiningTableService>();
            // New ids on each call keep each test's tables apart.
            Guid a1 = Guid.NewGuid(), a2 = Guid.NewGuid();
            await tables.SyncTableAsync(new DiningTableSyncDto { Id = a1, Name = "A1" });
            await tables.SyncTableAsync(new DiningTableSyncDto { Id = a2, Name = "A2" });
            var dishes = provider.GetService<IDishesService>();
            // Each dish gets one specification, 标准, with a basic price and a member price.
            foreach (var (name, price, memberPrice) in new[] { ("宫保鸡丁", 38m, 35m), ("拍黄瓜", 12m, 10m) })
            {
                await dishes.SyncDishesAsync(new DishesSyncDto
                {
                    Id = Guid.NewGuid(),
                    Name = name,
                    Status = 1,
                    DishesSpecification = new List<DishesSpecificationDto> { new DishesSpecificationDto { Id = Guid.NewGuid(), Name = "标准", BasicPrice = price, MemberPrice = memberPrice } },
                    DishesPracticeRelation = new List<DishesPracticeDto>(),
                    DishesProcessingRelation = new List<DishesProcessingDto>(),
                });
            }
            // Listed after syncing; Single fails if a name occurs twice.
            var list = await dishes.GetListAsync(null, null, null);
            return (a1, a2, list.Single(x => x.Name == "宫保鸡丁"), list.Single(x => x.Name == "拍黄瓜"));
        }

        /// <summary>
        /// n order lines of a dish at its basic price, one group per dish, as the POS sends them.
        /// </summary>
        private static IEnumerable<OrderDishesDto> Lines(DishesDto dish, int n)
        {
            // Only the first specification is used, for every line.
            var spec = dish.Specifications[0];
            return Enumerable.Range(0, n).Select(_ => new OrderDishesDto
            {
                DishesId = dish.Id,
                DishesName = dish.Name,
                DishesPrice = spec.BasicPrice,
                OriginalPrice = spec.BasicPrice,
                DishesSpecificationId = spec.Id,
                DishesSpecificationName = spec.Name,
                Specifications = new List<DishesSpecificationDto> { spec },
                OrderDishesGroup = dish.Id.ToString(),
            });
        }

        /// <summary>
        /// Opens an order on the table and adds the lines; returns the order no.
        /// </summary>
        private static async Task<string> OpenAsync(ServiceProvider provider, Guid table, IEnumerable<OrderDishesDto> lines)
        {
            // Every order opened here has two diners.
            var no = await provider.GetService<IOrderService>().SubmitAsync(new SubmitOrderDto { DiningTableId = table, ActualNumberDiners = 2 });
            await provider.GetService<IOrderService>().BatchAddDishesAsync(new AddDishesDto { OrderNo = no, Dishes = lines.ToList() });
            return no;
        }

        private static async Task<decimal> BalanceAsync(ServiceProvider provider)
        {
            // Single fails unless exactly one member has this phone number.
            return Assert.Single(await provider.GetService<IMemberService>().SearchAsync("13800000001")).Balance;
        }

        /// <summary>
        /// An enabled receipt printer (both rules on) with a template printing order no., table and paid amount for each ticket type; returns its name.
        /// </summary>
        private static async Task<string> PrinterAsync(ServiceProvider provider, params TicketType[] types)
        {
            var devices = provider.GetService<IPrintDeviceService>();
            var name = "P" + Guid.NewGuid().ToString("N");
            // A receipt printer with Version 1; the name is unique per call.
            await devices.AddAsync(new PrintDeviceDto { Name = name, DisplayName = name, DeviceType = PrintDeviceType.Receipt, Width = 80, Height = 100, Version = 1 });
            // Turns on every purpose rule of the new printer.
            foreach (var rule in (await devices.GetListAsync()).Single(x => x.Name == name).PurposeTactics)
            {
                await provider.GetService<IPrintDevicePurposeTacticsService>().SetStatusAsync(new PrintDevicePurposeStatusSettingDto { Id = rule.Id.Value, Status = true });
            }
            foreach (var type in types)
            {
                // One enabled receipt template per ticket type, printing ddh, zh and sfje.
                await provider.GetService<ICustomPrintTemplateService>().SaveOrUpdateAsync(new CustomPrintTemplateDto
                {
                    Id = Guid.NewGuid(),
                    Name = type.ToString(),
                    TicketType = (int)type,
                    Classify = (int)PrintDeviceType.Receipt,
                    Status = true,
                    Width = 80,
                    Attributes = new[] { "ddh", "zh", "sfje" }.Select(x => new CustomPrintTemplateAttribute { name = x }).ToList(),
                });
            }
            return name;
        }

        private static async Task<List<CustomPrintTemplateDto>> TicketsAsync(string printer, int count)
        {
            // Each matching log line is a ClientPrintModel whose message is the filled template.
            return (await StandIns.PosLogAsync("print", x => x.Contains(printer), count)).Select(x => JsonConvert.DeserializeObject<ClientPrintModel<CustomPrintTemplateDto>>(x).message).ToList();
        }

        private static string Value(CustomPrintTemplateDto ticket, string name)
        {
            // Single throws if the attribute is missing or appears more than once.
            return ticket.Attributes.Single(x => x.name == name).value;
        }
    }
}
