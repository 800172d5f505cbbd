using Common;
using Common.Enums;
using Entitys;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Repository;
using Services;
using Services.Dto;
using Services.Dto.MemberBills;
using Services.Dto.Members;
using Services.Dto.Payment;
using Services.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.Caching;
using System.Text;
using System.Threading.Tasks;
using Xunit;

#pragma warning disable CS0612 // IMemberBillService.TransactionAsync is marked obsolete yet is one of the jobs

namespace LocalService.Tests
{
    /// <summary>
    /// Account, member, bill, payment, group-buy and shift services through the container as App builds it,
    /// against the cloud stand-in (seed.json: tenant 10001, cashiers 1001/123456 and 1002/654321).
    /// </summary>
    public class AccountAndCloudServiceTests
    {
        private static readonly Guid TenantId = Guid.Parse("7a3c1e52-0000-4000-8000-000000000001");

        // S1 sign in (cloud)
        [Fact]
        public async Task SignInSavesTheAccountAndOpensASession()
        {
            StandIns.EnsureStarted();
            var provider = AppServices.Build();
            var account = provider.GetService<IAccountService>();
            var dto = await account.LoginAsync("10001", "1001", "123456");
            Assert.Equal((TenantId, "管理员", "示例餐厅", true, false), (dto.TenantId, dto.RealName, dto.TenantName, dto.IsExpires, dto.IsWorking));
            Assert.Equal(dto.Id, ((AccountSession)MemoryCache.Default[dto.Token]).Id);
            var row = Assert.Single(await provider.GetService<AccountRepository>().GetListAsync());
            // The local row keeps the MD5 of the password. That is what the offline fallback
            // checks a password against when the cloud cannot be reached.
            Assert.Equal((dto.Id, TenantId, Utils.Get_MD5("123456")), (row.Id, row.TenantId, row.Password));
            // the cloud refuses a wrong password even though the local account exists
            Assert.Equal(-1, (await Assert.ThrowsAsync<CustomException>(() => account.LoginAsync("10001", "1001", "654321"))).Code);
        }

        // S1 sign in: local fallback when the cloud is unreachable
        [Fact]
        public async Task SignInFallsBackToTheLocalAccountWhenTheCloudIsDown()
        {
            var provider = AppServices.SignedIn();
            var account = provider.GetService<IAccountService>();
            var cloud = Config.CloudBaseAddress;
            // FreePort hands out a port that nothing listens on, so every cloud call fails. Config
            // is static, so the finally block must restore it, or later tests would lose the
            // cloud.
            Config.CloudBaseAddress = $"http://127.0.0.1:{FreePort()}/";
            try
            {
                var dto = await account.LoginAsync("10001", "1001", "123456");
                Assert.Equal((TenantId, "1001"), (dto.TenantId, dto.UserName));
                Assert.NotNull(MemoryCache.Default[dto.Token]);
                await Assert.ThrowsAsync<CustomException>(() => account.LoginAsync("10001", "1001", "654321"));
                // 1002 never signed in online on this device
                await Assert.ThrowsAsync<CustomException>(() => account.LoginAsync("10001", "1002", "654321"));
            }
            finally
            {
                Config.CloudBaseAddress = cloud;
            }
        }

        // S1 last sign-in, sign-in history, quit
        [Fact]
        public async Task HistoryListsEverySignInTheLastComesFirstAndQuitEndsTheSession()
        {
            var provider = AppServices.SignedIn();
            var account = provider.GetService<IAccountService>();
            // The token is taken before 1002 signs in. Quitting with it afterwards still leaves no
            // current user.
            var token = YtSession<string>.Token;
            await account.LoginAsync("10001", "1002", "654321");
            // Sorted by name because the order of the list is not what this line checks.
            // LastLoginInfoAsync shows that 1002, the later sign-in, comes back as the last one.
            Assert.Equal(new[] { "1001", "1002" }, (await account.GetListAsync()).Select(a => a.UserName).OrderBy(n => n));
            var last = await account.LastLoginInfoAsync();
            Assert.Equal(("10001", "1002"), (last.Tenant, last.UserName));
            Assert.True(account.QuitAsync(Guid.Parse(token)));
            Assert.Null(YtSession<AccountSession>.CurrentUser);
        }

        // S1 SMS sign-in: the cloud texts a code (answered over HTTP by its stand-in) that signs in once
        [Fact]
        public async Task SmsSignInTakesTheTextedCodeOnce()
        {
            StandIns.EnsureStarted();
            var account = AppServices.Build().GetService<IAccountService>();
            using var http = new HttpClient();
            Task<HttpResponseMessage> AskCodeAsync(string phone) => http.PostAsync($"{Config.CloudBaseAddress}api/account/smscode",
                new StringContent(JsonConvert.SerializeObject(new { Phone = phone }), Encoding.UTF8, "application/json"));
            // A phone that no seeded cashier has is answered with 404.
            Assert.Equal(HttpStatusCode.NotFound, (await AskCodeAsync("13800000009")).StatusCode);
            var code = JsonConvert.DeserializeObject<string>(await (await AskCodeAsync("13900000002")).Content.ReadAsStringAsync());

            var dto = await account.SmsLoginAsync("13900000002", code);
            Assert.Equal(("10001", "1002", TenantId, "示例餐厅"), (dto.Tenant, dto.UserName, dto.TenantId, dto.TenantName));
            Assert.Equal(dto.Id, ((AccountSession)MemoryCache.Default[dto.Token]).Id);
            // the SMS session has no password: its cloud calls take the SMS sign-in, which no other caller gets
            YtSession<string>.Token = dto.Token;
            Assert.Equal(new[] { "order" }, JArray.Parse(await account.GetUserRoleMenusAsync()).Select(m => (string)m["Code"]));
            YtSession<string>.Token = null;
            await Assert.ThrowsAsync<CustomException>(() => account.UpdateIpAddressAsync(TenantId, "10001", "1002", null, "127.0.0.1"));
            // The same code is refused a second time.
            Assert.Equal(-1, (await Assert.ThrowsAsync<CustomException>(() => account.SmsLoginAsync("13900000002", code))).Code);
            var next = JsonConvert.DeserializeObject<string>(await (await AskCodeAsync("13900000002")).Content.ReadAsStringAsync());
            // The guess must differ from the code just issued. If the new code is "000000" the
            // guess is "000001", otherwise it is "000000".
            Assert.Equal(-1, (await Assert.ThrowsAsync<CustomException>(() => account.SmsLoginAsync("13900000002", next == "000000" ? "000001" : "000000"))).Code);
            // the account row the SMS sign-in made takes the password sign-in too
            Assert.Equal(dto.Id, (await account.LoginAsync("10001", "1002", "654321")).Id);
        }

        // S2 tenant info, user configuration, role menus, user property, report IP / device code
        [Fact]
        public async Task TenantAndUserInfoComeFromTheCloudWhichKeepsTheReportedIpAndDeviceCode()
        {
            var provider = AppServices.SignedIn();
            var account = provider.GetService<IAccountService>();
            var deviceCode = Guid.NewGuid().ToString("N");
            Assert.True(await account.UpdateIpAddressAsync(TenantId, "10001", "1001", "123456", "127.0.0.1"));
            Assert.True(await account.UpdateDeviceCodeAsync(TenantId, "10001", "1001", "123456", deviceCode));
            var tenant = await account.GetTenantInfoAsync();
            Assert.Equal((TenantId, "10001", "示例餐厅", "127.0.0.1", deviceCode), (tenant.Id, tenant.Code, tenant.Name, tenant.ServiceIp, tenant.DeviceCode));
            var property = await account.GetUserPropertyAsync();
            Assert.Equal(("示例餐厅", "管理员", deviceCode), (property.tenantName, property.name, property.deviceCode));
            Assert.Equal(1, (int)JObject.Parse(await account.GetUserConfigurationAsync())["BusinessMode"]);
            Assert.Equal(new[] { "order", "member", "setting" }, JArray.Parse(await account.GetUserRoleMenusAsync()).Select(m => (string)m["Code"]));
            // another tenant's IP may not be reported
            await Assert.ThrowsAsync<CustomException>(() => account.UpdateIpAddressAsync(Guid.NewGuid(), "10001", "1001", "123456", "127.0.0.1"));
        }

        // S3 device activation: refused, nothing written, the sign-in stays expired even with a token file
        [Fact]
        public async Task ActivationIsRefusedAndTheDeviceStaysExpired()
        {
            var provider = AppServices.SignedIn();
            var account = provider.GetService<IAccountService>();
            var authPath = Config.AuthPath;
            // A fresh file in the temp folder keeps this test away from any real auth file. The
            // path is restored in finally because Config is shared.
            Config.AuthPath = Path.Combine(Path.GetTempPath(), $"auth-{Guid.NewGuid():N}.txt");
            try
            {
                await Assert.ThrowsAsync<CustomException>(() => account.ActivationAsync(new AccountActivationDto { Code = Guid.NewGuid() }));
                Assert.False(File.Exists(Config.AuthPath));
                // Even a token file naming this tenant does not lift the expiry.
                File.WriteAllText(Config.AuthPath, $"a.b.{TenantId}");
                Assert.True((await account.LoginAsync("10001", "1001", "123456")).IsExpires);
            }
            finally
            {
                File.Delete(Config.AuthPath);
                Config.AuthPath = authPath;
            }
        }

        // S19 barcode payment: pay, detail, check
        [Fact]
        public async Task BarcodePaymentSucceedsOnceTheCustomerHasPaid()
        {
            var provider = AppServices.SignedIn();
            var payment = provider.GetService<IPaymentService>();
            var order = await OrderAsync(provider, OrderStatus.Ordering, ("宫保鸡丁", 38m));
            // Not awaited yet: UnifiedOrderAsync keeps polling until the customer pays, so it must
            // already be running when MarkPaid is called.
            var paying = payment.UnifiedOrderAsync(new UnifiedOrderDto { OrderNo = order.OrderNo, Amount = "38.00", AuthCode = "134567890123456789" });
            Assert.True(await UntilAsync(() => Task.FromResult(CloudServer.Program.MarkPaid(order.OrderNo))));
            var result = await paying;
            Assert.Equal(38m, result.Amount);
            // paid while polled: reported to the POS client
            Assert.Single(await StandIns.PosLogAsync("payment", x => x.EndsWith($",{result.Amount}"), 1));
            Assert.Equal(1, (await payment.GetPaymentDetailAsync(result.TransactionNo, order.OrderNo)).data.rsy_online_order_detail_response.pay_state);
            // a paid payment cannot be closed
            Assert.Equal("fail", (await payment.CancelOrderAsync(result.TransactionNo, order.OrderNo)).data.rsy_online_trade_close_response.status);
            // CheckPaymentStatusAsync fails while the local order is not Paid, even though the
            // cloud has been paid. It succeeds once the order row says Paid.
            await Assert.ThrowsAsync<CustomException>(() => payment.CheckPaymentStatusAsync(order.OrderNo));
            order.Status = OrderStatus.Paid;
            await provider.GetService<OrderInfoRepository>().UpdateAsync(order);
            Assert.True(await payment.CheckPaymentStatusAsync(order.OrderNo));
        }

        // S19 barcode payment: cancel while the customer has not paid; unknown wallet refused
        [Fact]
        public async Task CancelledBarcodePaymentFails()
        {
            var provider = AppServices.SignedIn();
            var payment = provider.GetService<IPaymentService>();
            await Assert.ThrowsAsync<CustomException>(() => payment.UnifiedOrderAsync(new UnifiedOrderDto { OrderNo = "P1", Amount = "1", AuthCode = "990000000000" }));
            var orderNo = Utils.GetRandomOrderNoString(20, "P");
            var paying = payment.UnifiedOrderAsync(new UnifiedOrderDto { OrderNo = orderNo, Amount = "12.50", AuthCode = "284567890123456789" });
            Assert.True(await UntilAsync(async () => (await payment.GetPaymentDetailAsync(null, orderNo)).code == 200));
            Assert.Equal(0, (await payment.GetPaymentDetailAsync(null, orderNo)).data.rsy_online_order_detail_response.pay_state);
            Assert.Equal("success", (await payment.CancelOrderAsync(null, orderNo)).data.rsy_online_trade_close_response.status);
            // Closing the order ends the pending payment task with this message.
            Assert.Equal("支付失败或用户取消，请重新扫码!", (await Assert.ThrowsAsync<CustomException>(() => paying)).Message);
        }

        // S21 members: create, search, reset password, recharge rules, member types
        [Fact]
        public async Task MemberIsCreatedFoundAndItsPasswordReset()
        {
            var provider = AppServices.SignedIn();
            var members = provider.GetService<IMemberService>();
            var member = await NewMemberAsync(provider);
            Assert.Equal(("普通会员", 0m), (member.LevelName, member.Balance));
            var found = Assert.Single(await members.SearchAsync(member.Phone));
            Assert.Equal((member.Id, "测试"), (found.Id, found.RealName));
            Assert.True(await members.ResetPasswordAsync(new MemberResetPasswordDto { Id = member.Id, OldPassword = "111111", Password = "222222" }));
            // the old password no longer counts
            await Assert.ThrowsAsync<CustomException>(() => members.ResetPasswordAsync(new MemberResetPasswordDto { Id = member.Id, OldPassword = "111111", Password = "333333" }));
            Assert.Equal(new[] { (100m, 10m, false), (500m, 80m, true) }, (await members.RechargeRuleAsync()).Select(r => (r.Amount, r.GiveAmount, r.IsRecommend)));
            Assert.Equal(new[] { (1, "普通会员"), (2, "金卡会员") }, (await members.MemberTypeAsync()).Select(t => (t.Level, t.Name)));
        }

        // S21 rules: a phone registers once, an empty keyword finds nobody
        [Fact]
        public async Task MemberPhoneRegistersOnce()
        {
            var provider = AppServices.SignedIn();
            var members = provider.GetService<IMemberService>();
            var member = await NewMemberAsync(provider);
            await Assert.ThrowsAsync<CustomException>(() => members.CreateAsync(new MemberCreateDto { Phone = member.Phone, RealName = "重复" }));
            Assert.Single(await members.SearchAsync(member.Phone));
            Assert.Empty(await members.SearchAsync(" "));
        }

        // S22 member bills: list, create, recharge, pre-recharge and pay success, transaction
        [Fact]
        public async Task RechargeAndPaymentsMoveTheMemberBalanceAndAreBilled()
        {
            var provider = AppServices.SignedIn();
            var bills = provider.GetService<IMemberBillService>();
            var member = await NewMemberAsync(provider);
            // The result is the new balance: 100 paid plus 10 given = 110.
            Assert.Equal(110m, await bills.RechargeAsync(new MemberRechargeDto { MemberId = member.Id, Amount = 100, GiveAmount = 10, PayMethod = 2 }));
            var consume = await bills.CreateAsync(new CreateMemberBillDto { MemberId = member.Id, MemberBillType = 1, Amount = 30 });
            Assert.Equal((1, 30m), (consume.MemberBillType, consume.Amount));
            var billNo = await bills.PreRechargeAsync(new MemberPreRechargeDto { MemberId = member.Id, Amount = 50, GiveAmount = 5, PayMethod = 1 });
            // 110 − 30 consumed = 80. A pre-recharge moves nothing until it is paid.
            Assert.Equal(80m, await BalanceAsync(provider, member));
            // A paid amount of 40 is short of the 50 pre-recharged, so it is refused.
            await Assert.ThrowsAsync<CustomException>(() => bills.PaySuccessAsync(new MemberPaySuccessDto { BillNo = billNo, PaidAmount = 40, PayMethod = 1 }));
            Assert.True(await bills.PaySuccessAsync(new MemberPaySuccessDto { BillNo = billNo, PaidAmount = 50, PayMethod = 1, TransactionNo = "T1" }));
            Assert.True(await bills.TransactionAsync(new MemberTransactionDto { MemberId = member.Id, Amount = 35 }));
            // no more than the balance can be spent
            await Assert.ThrowsAsync<CustomException>(() => bills.TransactionAsync(new MemberTransactionDto { MemberId = member.Id, Amount = 101 }));
            // 80 + 50 + 5 from the paid pre-recharge = 135, then 135 − 35 spent = 100. The refused
            // 101 changes nothing.
            Assert.Equal(100m, await BalanceAsync(provider, member));
            var list = await bills.GetListAsync(new MemberBillRequestDto { MemberId = member.Id });
            // Newest first: spend 35, pre-recharge 50, consume 30, recharge 100. Given amounts do
            // not appear as separate bills.
            Assert.Equal(new[] { 1, 2, 1, 2 }, list.Select(b => b.MemberBillType));
            Assert.Equal(new[] { 35m, 50m, 30m, 100m }, list.Select(b => b.Amount));
            // Page 2 of size 3 skips the three newest bills and leaves only the oldest, the
            // recharge.
            Assert.Equal(new[] { 100m }, (await bills.GetListAsync(new MemberBillRequestDto { MemberId = member.Id, PageIndex = 2, PageSize = 3 })).Select(b => b.Amount));
        }

        // S22 member bills: transfer, revocation, refund, order refund, revoke recharge
        [Fact]
        public async Task BillsAreUndoneByRevocationRefundsAndTransfer()
        {
            var provider = AppServices.SignedIn();
            var bills = provider.GetService<IMemberBillService>();
            var (from, to) = (await NewMemberAsync(provider), await NewMemberAsync(provider));
            await bills.RechargeAsync(new MemberRechargeDto { MemberId = from.Id, Amount = 100, PayMethod = 2 });
            var recharge = (await bills.GetListAsync(new MemberBillRequestDto { MemberId = from.Id })).Single();
            // Revoking the recharge takes the balance from 100 back to 0. Revoking it again is
            // refused.
            Assert.True(await bills.OrderRevocationAsync(new MemberRevocationRechargeDto { BillNo = recharge.BillNo }));
            Assert.Equal(0m, await BalanceAsync(provider, from));
            await Assert.ThrowsAsync<CustomException>(() => bills.OrderRevocationAsync(new MemberRevocationRechargeDto { BillNo = recharge.BillNo }));
            Assert.True(await bills.OrderRefundAsync(new MemberOrderRefundDto { MemberId = from.Id, Amount = 20, OrderNo = "O1" }));
            var extra = await bills.CreateAsync(new CreateMemberBillDto { MemberId = from.Id, MemberBillType = 2, Amount = 10 });
            // The order refund of 20 plus the type-2 bill of 10 gives 30. Revoking that bill
            // leaves 20 to transfer.
            Assert.Equal(30m, await BalanceAsync(provider, from));
            Assert.True(await bills.RevocationAsync(extra.Id));
            Assert.True(await bills.TransferAsync(new MemberTransferDto { MemberId = from.Id, ToMemberId = to.Id }));
            // The transfer moves the whole balance, 20, from one member to the other.
            Assert.Equal((0m, 20m), (await BalanceAsync(provider, from), await BalanceAsync(provider, to)));
            Assert.True(await bills.RefundAsync(new MemberRefundDto { MemberId = to.Id }));
            Assert.Equal(0m, await BalanceAsync(provider, to));
        }

        // S22 balances from the local bills: recharge + transfer in - consume - transfer out
        [Fact]
        public async Task MemberBalanceIsSummedFromTheLocalBills()
        {
            var provider = AppServices.SignedIn();
            var bills = provider.GetService<IMemberBillService>();
            Guid a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid();
            // Types 2 and 4 add, 1 and 3 subtract, and 5 counts for nothing: 100 + 30 − 20 − 5 =
            // 105. b has only its 50, and c, with no bills, gets 0.
            var rows = new[] { (a, 2, 100m), (a, 4, 30m), (a, 1, 20m), (a, 3, 5m), (a, 5, 999m), (b, 2, 50m) };
            await provider.GetService<MemberBillRepository>().InsertRangeAsync(rows.Select(x => new MemberBill { MemberId = x.Item1, MemberBillType = x.Item2, Amount = x.Item3 }).ToList());
            Assert.Equal(105m, await bills.GetMemberBalanceAsync(a));
            Assert.Equal(new Dictionary<Guid, decimal> { [a] = 105m, [b] = 50m, [c] = 0m }, await bills.GetMemberBalanceAsync(new List<Guid> { a, b, c }));
            // the local bill service sums a member's bills the same way, one member or many
            var local = ActivatorUtilities.CreateInstance<MemberBillService>(provider);
            Assert.Equal(105m, await local.GetMemberBalanceAsync(a));
            Assert.Equal(105m, (await local.GetMemberBalanceAsync(new List<Guid> { a }))[a]);
        }

        // S23 group-buy: platforms, prepare, verify, cancel
        [Fact]
        public async Task CouponIsPreparedAgainstTheOrderVerifiedOntoItsDishAndCancelled()
        {
            var provider = AppServices.SignedIn();
            var tuanGou = provider.GetService<ITuanGouService>();
            var order = await OrderAsync(provider, OrderStatus.Ordering, ("宫保鸡丁", 38m), ("可乐", 5m));
            Assert.Equal(new[] { "抖音", "美团" }, (await tuanGou.ListAsync()).Select(p => p.Name));
            var prepared = Assert.Single(await tuanGou.PrepareAsync(order.OrderNo, "100000000001"));
            // The coupon covers the 38 dish while 29.9 is what is actually paid for it.
            Assert.Equal((38m, 29.9m), (prepared.CouponPayAmount, prepared.PayAmount));
            // a coupon for a dish the order lacks does not fit
            Assert.Empty(await tuanGou.PrepareAsync(order.OrderNo, "100000000003"));
            var verifyId = Assert.Single(await tuanGou.VerifyAsync(new TuanGouVerifyRequestDto { OrderNo = order.OrderNo, DishesName = "宫保鸡丁", DishesPrice = 38, CouponPayPrice = 29.9m, Codes = new[] { "100000000001" } })).VerifyId;
            Assert.Equal(verifyId, Assert.Single(await provider.GetService<OrderGroupCouponRepository>().GetListAsync()).VerifyId);
            Assert.Equal(verifyId, (await DishAsync(provider, order, "宫保鸡丁")).GroupCouponVerifyId);
            // A coupon that has been verified cannot be prepared again.
            await Assert.ThrowsAsync<CustomException>(() => tuanGou.PrepareAsync(order.OrderNo, "100000000001"));
            Assert.True(await tuanGou.CancelVerifyAsync(new TuanGouCancelVerifyRequestDto { VerifyId = verifyId }));
            Assert.Empty(await provider.GetService<OrderGroupCouponRepository>().GetListAsync());
            // After cancelling, the dish's verify id is empty rather than null.
            Assert.Empty((await DishAsync(provider, order, "宫保鸡丁")).GroupCouponVerifyId);
            // more coupons than dishes at that price: each dish takes one, the rest stay on the order
            var verified = await tuanGou.VerifyAsync(new TuanGouVerifyRequestDto { OrderNo = order.OrderNo, DishesName = "宫保鸡丁", DishesPrice = 38, CouponPayPrice = 29.9m, Codes = new[] { "100000000001", "100000000002" } });
            Assert.Equal(2, (await provider.GetService<OrderGroupCouponRepository>().GetListAsync()).Count);
            Assert.Equal(verified[0].VerifyId, (await DishAsync(provider, order, "宫保鸡丁")).GroupCouponVerifyId);
            // Frees both coupons so the order is left with none.
            await tuanGou.BatchCancelVerifyAsync(new TuanGouCancelVerifyRequestDto { OrderNo = order.OrderNo });
        }

        // S23 group-buy: batch cancel
        [Fact]
        public async Task BatchCancelFreesEveryCouponOfTheOrder()
        {
            var provider = AppServices.SignedIn();
            var tuanGou = provider.GetService<ITuanGouService>();
            // Two identical dishes, so each of the two coupons lands on one of them.
            var order = await OrderAsync(provider, OrderStatus.Ordering, ("宫保鸡丁", 38m), ("宫保鸡丁", 38m));
            var codes = new[] { "100000000001", "100000000002" };
            await tuanGou.VerifyAsync(new TuanGouVerifyRequestDto { OrderNo = order.OrderNo, DishesName = "宫保鸡丁", DishesPrice = 38, CouponPayPrice = 29.9m, Codes = codes });
            var dishes = provider.GetService<OrderDishesRepository>();
            Assert.All(await dishes.GetListAsync(x => x.OrderId == order.Id), d => Assert.NotEmpty(d.GroupCouponVerifyId));
            Assert.True(await tuanGou.BatchCancelVerifyAsync(new TuanGouCancelVerifyRequestDto { OrderNo = order.OrderNo }));
            Assert.Empty(await provider.GetService<OrderGroupCouponRepository>().GetListAsync());
            Assert.All(await dishes.GetListAsync(x => x.OrderId == order.Id), d => Assert.Empty(d.GroupCouponVerifyId));
            // A coupon freed by the batch cancel can be prepared again.
            Assert.Single(await tuanGou.PrepareAsync(order.OrderNo, codes[1]));
        }

        // S32 shifts: start, situation, petty cash, statement
        [Fact]
        public async Task ShiftStartsOnceAndReportsItsSituationPettyCashAndStatement()
        {
            var provider = AppServices.SignedIn();
            var working = provider.GetService<IWorkingRecordService>();
            Assert.True(await working.WorkingAsync(new WorkingStartDto { WorkingShift = 1, PettyCash = 200 }));
            // A second start while a shift is open is refused.
            await Assert.ThrowsAsync<CustomException>(() => working.WorkingAsync(new WorkingStartDto { WorkingShift = 1 }));
            Assert.True(await working.ModifyPettyCashAsync(new ModifyPettyCashDto { PettyCash = 300 }));
            await OrderAsync(provider, OrderStatus.Paid, ("宫保鸡丁", 38m), ("可乐", 5m));
            var situation = await working.WorkingBaseSituationAsync();
            Assert.Equal((1, 1), (situation.TotalNotTransferCount, situation.TotalSettlementOrderCount));
            var statement = await working.Statement(null);
            var daily = Assert.Single(statement.DailyStatement);
            Assert.Equal((300m, 1), (daily.PettyCash, daily.SettlementOrder.OrderCount));
            // 38 + 5, both paid in cash.
            Assert.Equal(43m, daily.IncomeStatement.Single(x => x.PayMethod == "现金支付").BusinessIncome);
            Assert.Equal(43m, statement.ConsumptionStatistics.BusinessIncomeAmount);
            Assert.Equal(new[] { "可乐", "宫保鸡丁" }, statement.SalesSummary.Select(s => s.DishesName).OrderBy(n => n));
            // the card part of a member payment counts once; cancelled and open orders of the shift are reported
            var byMember = await OrderAsync(provider, OrderStatus.Paid, ("鱼香肉丝", 20m));
            (byMember.PayMethod, byMember.MemberPaidAmount) = ((int)PayMethodType.Member, 18m);
            await provider.GetService<OrderInfoRepository>().UpdateAsync(byMember);
            await OrderAsync(provider, OrderStatus.Cancelled, ("拍黄瓜", 12m));
            await OrderAsync(provider, OrderStatus.Ordering, ("米饭", 2m));
            daily = Assert.Single((await working.Statement(null)).DailyStatement);
            // The cancelled order shows up as one cancellation of 12, and the open order as one
            // unsettled order of 2.
            Assert.Equal((81m, 1, 12m, 1, 2m), (daily.Income, daily.SensitivityOperation.CancelOrderCount, daily.SensitivityOperation.CancelOrderAmount, daily.NotSettlementOrder.OrderCount, daily.NotSettlementOrder.OrderAmount));
            // A sign-in made while the shift is open reports it as working.
            Assert.True((await provider.GetService<IAccountService>().LoginAsync("10001", "1001", "123456")).IsWorking);
        }

        // S32 shifts: hand over (AMQP sync only when the broker takes the records), hand-over records
        [Fact]
        public async Task HandOverClosesTheShiftAndMarksRecordsSyncedOnlyWhenTheBrokerTakesThem()
        {
            var provider = AppServices.SignedIn();
            var working = provider.GetService<IWorkingRecordService>();
            var records = provider.GetService<WorkingRecordRepository>();
            var stashes = provider.GetService<OrderStashRepository>();
            var userId = YtSession<Guid>.Id;
            await working.WorkingAsync(new WorkingStartDto { WorkingShift = 2, PettyCash = 100 });
            // A stash this cashier still has open blocks the hand-over with code -11.
            await stashes.InsertAsync(new OrderStash { CreatorId = userId });
            // a stash left open blocks the hand-over
            Assert.Equal(-11, (await Assert.ThrowsAsync<CustomException>(() => working.TransferAsync(new WorkingEndDto { Income = 10 }))).Code);
            await stashes.DeleteAsync(x => x.CreatorId == userId);
            var amqpPort = Config.AmqpPort;
            // Nothing listens on this port, so the broker never takes the record and it stays
            // unsynced. The port is restored in finally.
            Config.AmqpPort = FreePort();
            try
            {
                Assert.True(await working.TransferAsync(new WorkingEndDto { Income = 10 }));
            }
            finally
            {
                Config.AmqpPort = amqpPort;
            }
            var first = Assert.Single(await records.GetListAsync());
            Assert.False(first.IsSync);
            Assert.Equal(10m, first.Income);
            Assert.NotNull(first.EndDate);
            Assert.Contains("账单汇总", first.Statement);
            // With no shift open, a further hand-over is refused.
            await Assert.ThrowsAsync<CustomException>(() => working.TransferAsync(new WorkingEndDto()));
            await working.WorkingAsync(new WorkingStartDto { WorkingShift = 1 });
            Assert.True(await working.TransferAsync(new WorkingEndDto { Income = 20 }));
            // Once the broker is reachable, the hand-over marks every record as synced, including
            // the one left behind earlier.
            Assert.All(await records.GetListAsync(), r => Assert.True(r.IsSync));
            var history = await working.TransferRecordAsync(0, null, null, 1);
            // Newest first: shift 1 shows as 午班 and shift 2 as 晚班.
            Assert.Equal(new[] { ("午班", 20m), ("晚班", 10m) }, history.Select(h => (h.WorkingShift, h.Income)));
            await working.WorkingAsync(new WorkingStartDto { WorkingShift = 1 });
            // The shift still open has no end date.
            Assert.Null(Assert.Single(await working.TransferRecordAsync(1, DateTime.Today, DateTime.Now.AddMinutes(1), 1)).EndDate);
        }

        /// <summary>
        /// An order of the signed-in cashier, paid in cash when Paid, with one dish row per (name, price).
        /// </summary>
        private static async Task<OrderInfo> OrderAsync(IServiceProvider provider, OrderStatus status, params (string Name, decimal Price)[] dishes)
        {
            var order = new OrderInfo
            {
                Id = Guid.NewGuid(), OrderNo = Utils.GetRandomOrderNoString(20, "T"), Status = status, OrderType = OrderType.Foreground,
                PayMethod = (int)PayMethodType.Cash, PaidAmount = dishes.Sum(d => d.Price), PaidDate = status == OrderStatus.Paid ? DateTime.Now : null
            };
            await provider.GetService<OrderInfoRepository>().InsertAsync(order);
            await provider.GetService<OrderDishesRepository>().InsertRangeAsync(dishes.Select(d => new OrderDishes { OrderId = order.Id, DishesId = Guid.NewGuid(), DishesName = d.Name, DishesPrice = d.Price, OriginalPrice = d.Price }).ToList());
            return order;
        }

        private static Task<OrderDishes> DishAsync(IServiceProvider provider, OrderInfo order, string name)
        {
            return provider.GetService<OrderDishesRepository>().GetFirstAsync(x => x.OrderId == order.Id && x.DishesName == name);
        }

        private static Task<MemberDto> NewMemberAsync(IServiceProvider provider)
        {
            // 139 followed by eight random digits makes a fresh 11-digit phone, so repeated runs
            // do not trip the one-registration-per-phone rule.
            return provider.GetService<IMemberService>().CreateAsync(new MemberCreateDto { Phone = $"139{Random.Shared.Next(10000000, 99999999)}", RealName = "测试", Paasword = "111111", Level = 1 });
        }

        private static async Task<decimal> BalanceAsync(IServiceProvider provider, MemberDto member)
        {
            // The balance is read through the member search by phone.
            return (await provider.GetService<IMemberService>().SearchAsync(member.Phone)).Single().Balance;
        }

        private static async Task<bool> UntilAsync(Func<Task<bool>> done)
        {
            // Up to 50 tries 100 ms apart, about 5 seconds in all.
            for (var i = 0; i < 50; i++)
            {
                if (await done())
                {
                    return true;
                }
                await Task.Delay(100);
            }
            return false;
        }

        private static int FreePort()
        {
            // Port 0 lets the OS choose a free port. Stopping the listener leaves nothing on it,
            // so a client sent there gets no answer.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.Server.LocalEndPoint).Port;
            listener.Stop();
            return port;
        }
    }
}
