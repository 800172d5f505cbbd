/*
 * Runs the Common cloud client classes (sign-in, licence, tenant and user settings, members,
 * group-buy coupons, payment gateway) against the services that StandIns.EnsureStarted brings up,
 * using the seeded tenant 10001 accounts. xUnit builds a new instance for every test, so the
 * constructor runs before each one: it starts the services and writes the fixed tenant id into
 * YtSession<Guid>. The member, coupon and payment tests change server state, so each reads the
 * values it compares against (the starting balance, a fresh order number) instead of assuming
 * them.
 */
using Common;
using Common.ServiceApi;
using Common.ServiceApi.RequestModel;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace LocalService.Tests
{
    /// <summary>
    /// Common's cloud clients against the cloud stand-in (seed.json: tenant 10001, account 1001 / 123456).
    /// </summary>
    public class CloudApiTests
    {
        /// <summary>
        /// The fixed tenant id that the server has to report for tenant 10001 after sign-in; the
        /// licence string and the payment models reuse it.
        /// </summary>
        private static readonly Guid TenantId = Guid.Parse("7a3c1e52-0000-4000-8000-000000000001");

        public CloudApiTests()
        {
            StandIns.EnsureStarted();
            // Sets the session tenant before any client is created, so tests that never sign in
            // still carry this tenant.
            YtSession<Guid>.TenantId = TenantId;
        }

        [Fact]
        public async Task SignInChecksThePassword()
        {
            var api = new ActivationApi();
            // A wrong password gives Code -2 and leaves no tenant info, which the next line reads
            // as null.
            Assert.Equal(-2, (await api.LoginV2Async("10001", "1001", "wrong")).Code);
            Assert.Null(await api.GetTenantInfoAsync<JObject>());
            Assert.Equal(0, (await api.LoginV2Async("10001", "1001", "123456")).Code);
            // After the correct password, the tenant info is a JObject whose TenantId field
            // converts to the fixed id.
            Assert.Equal(TenantId, (Guid)(await api.GetTenantInfoAsync<JObject>())["TenantId"]);
        }

        [Fact]
        public async Task LicenceIsRefused()
        {
            var api = new ActivationApi();
            await api.LoginAsync("10001", "1001", "123456");
            // Activation of any licence id is refused with CustomException, and verifying an
            // "a.b.<tenant>" string returns false.
            await Assert.ThrowsAsync<CustomException>(() => api.ActivationAsync(Guid.NewGuid()));
            Assert.False(await api.VerificationAsync($"a.b.{TenantId}"));
        }

        [Fact]
        public async Task DeviceCodeIsStored()
        {
            var tenantApi = new TenantApi();
            await tenantApi.LoginAsync("10001", "1001", "123456");
            // The device code is written through account 1001 and read back through account 1002
            // of the same tenant, so the server keeps it, not the client object.
            Assert.True(await tenantApi.UpdateDeviceCodeAsync(TenantId, "D-42"));
            var userApi = new UserApi();
            await userApi.LoginAsync("10001", "1002", "654321");
            Assert.Equal("D-42", (await userApi.GetMyPropertyAsync()).deviceCode);
        }

        [Fact]
        public async Task RechargeMovesTheMemberBalance()
        {
            var api = new MemberServiceApi();
            // Looks the member up by phone number and uses the first match; the balance before the
            // recharge comes from this result.
            var member = (await api.GetAsync<List<JObject>, object>("Search", new { Name = "13800000003" }))[0];
            var balance = await api.SendAsync<decimal, object>("Recharge", new { MemberId = member["Id"], Amount = 100m, GiftAmount = 10m, PayMethod = 2 });
            // Recharge returns the new balance: the old balance + Amount 100 + GiftAmount 10, so
            // it rises by 110.
            Assert.Equal((decimal)member["Balance"] + 110, balance);
            Assert.Equal(balance, (decimal)(await api.GetAsync<List<JObject>, object>("Search", new { Name = "13800000003" }))[0]["Balance"]);
            // Spending one more than the whole balance is refused with CustomException.
            await Assert.ThrowsAsync<CustomException>(() => api.SendAsync<bool, object>("Transaction", new { MemberId = member["Id"], Amount = balance + 1 }));
            Assert.True((bool)await api.SendAsync<dynamic, object>("ResetPassword", new { Id = member["Id"], Password = "123456" }));
        }

        [Fact]
        public async Task CouponVerifiesOnce()
        {
            var api = new TuanGouServiceApi();
            // Before verification, Prepare reports a CouponPayAmount of 500 for the code.
            Assert.Equal(500m, (decimal)(await api.GetAsync<List<JObject>, object>("Prepare", new { code = "100000000004" }))[0]["CouponPayAmount"]);
            var verified = await api.SendAsync<List<JObject>, object>("Verify", new { OrderNo = "OD1", Codes = new[] { "100000000004" } });
            // The same code under a second order number is refused; cancelling by the VerifyId
            // from the first verification then succeeds.
            await Assert.ThrowsAsync<CustomException>(() => api.SendAsync<List<JObject>, object>("Verify", new { OrderNo = "OD2", Codes = new[] { "100000000004" } }));
            Assert.True(await api.SendAsync<bool, object>("Cancel", new { VerifyId = verified[0]["VerifyId"] }));
        }

        [Fact]
        public async Task GatewayAnswersUnpaidUntilTheTestMarksItPaid()
        {
            var api = new PaymentApi();
            // A new order number on each run, so the gateway never sees an order it already knows.
            var orderNo = $"OD{Guid.NewGuid():N}";
            var pay = (await api.UnifiedOrderAsync(new UnifiedOrderRequestModel { OrderNo = orderNo, AuthCode = "134500000000000000", PayMethod = "1", TotalAmount = "12.5" })).data.rsy_online_barcodepay_response;
            Assert.Equal("TRADE_PROCESS", pay.trade_status);
            var detail = new PaymentOrderDetailModel { order_code = pay.order_code, out_trade_no = orderNo, tenantId = TenantId };
            var refund = new RefundOrderRequestModel { RefundAmount = "12.5", OrderNo = orderNo, TransactionNo = pay.order_code, TenantId = TenantId };
            // Before MarkPaid, the detail shows pay_state 0 and the refund fails. MarkPaid is
            // called in process on CloudServer.Program and returns true for this order number.
            Assert.Equal(0, (await api.GetOrderDetailAsync(detail)).data.rsy_online_order_detail_response.pay_state);
            Assert.Equal("fail", (await api.RefundOrderAsync(refund)).data.rsy_online_trade_refund_response.status);
            Assert.True(CloudServer.Program.MarkPaid(orderNo));
            // After marking, pay_state becomes 1 and the same refund succeeds.
            Assert.Equal(1, (await api.GetOrderDetailAsync(detail)).data.rsy_online_order_detail_response.pay_state);
            Assert.Equal("success", (await api.RefundOrderAsync(refund)).data.rsy_online_trade_refund_response.status);
        }
    }
}
