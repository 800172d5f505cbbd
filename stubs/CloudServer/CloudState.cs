// Stand-in for the cloud services of the POS maker: their state in memory, seeded from seed.json,
// and every answer computed from it (sign-in, tenant and user, member accounts, group-buy coupons,
// payment gateway, licence, master-data push).
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CloudServer
{
    public class CloudState
    {
        private readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);
        private readonly Dictionary<string, Account> _sessions = new Dictionary<string, Account>();
        private readonly List<Bill> _bills = new List<Bill>();
        private readonly List<Payment> _payments = new List<Payment>();
        private readonly Dictionary<string, string> _smsCodes = new Dictionary<string, string>();
        private int _sequence;

        public Tenant Tenant { get; set; }
        public List<Account> Accounts { get; set; }
        public List<JObject> MemberTypes { get; set; }
        public List<JObject> RechargeRules { get; set; }
        public List<Member> Members { get; set; }
        public List<JObject> Platforms { get; set; }
        public List<Coupon> Coupons { get; set; }
        public List<JObject> Areas { get; set; }
        public List<JObject> Tables { get; set; }
        public List<JObject> Classifies { get; set; }
        public List<JObject> Dishes { get; set; }

        public static CloudState Load(string path)
        {
            return JsonConvert.DeserializeObject<CloudState>(File.ReadAllText(path));
        }

        /// <summary>
        /// Answers api/{route}. The caller is the account of its bearer token; member, group-buy and
        /// payment calls may instead name the tenant in the TenantId header.
        /// </summary>
        public async Task<object> HandleAsync(string route, string token, Guid tenantId, JToken args)
        {
            await _gate.WaitAsync();
            try
            {
                if (route == "account/login")
                {
                    return Login(A<string>(args, "Tenant"), A<string>(args, "UserName"), A<string>(args, "Password"));
                }
                if (route == "account/smscode")
                {
                    return SmsCode(A<string>(args, "Phone"));
                }
                if (route == "account/smslogin")
                {
                    return SmsLogin(A<string>(args, "Phone"), A<string>(args, "Code"));
                }
                _sessions.TryGetValue(token ?? "", out var account);
                if (account == null && !(tenantId == Tenant.Id && route.Split('/')[0] is "member" or "tuangou" or "payment"))
                {
                    throw Fail("未登录或登录已过期", 401);
                }
                return route switch
                {
                    "account/info" => new { account.Id, account.UserName, account.RealName, TenantId = Tenant.Id, Tenant = Tenant.Code, TenantName = Tenant.Name, account.Roles, Tenant.Logo, Tenant.ServiceIp, Tenant.DeviceCode },
                    "user/property" => new { tenantName = Tenant.Name, name = account.RealName, logo = Tenant.Logo, deviceCode = Tenant.DeviceCode },
                    "user/configuration" => account.Configuration.ToString(Formatting.None),
                    "user/rolemenus" => account.RoleMenus.ToString(Formatting.None),
                    "tenant/info" => OwnTenant(args),
                    "tenant/serviceip" => (OwnTenant(args).ServiceIp = A<string>(args, "ServiceIp")) != null,
                    "tenant/devicecode" => (OwnTenant(args).DeviceCode = A<string>(args, "DeviceCode")) != null,
                    "licence/activation" => throw Fail("激活码无效，设备未授权", 403),
                    "licence/verification" => false,
                    "sync/pull" => await PullAsync(),
                    "member/create" => A<Guid?>(args, "MemberId") != null ? CreateBill(args) : CreateMember(args.ToObject<Member>()),
                    "member/resetpassword" => ResetPassword(FindMember(A<Guid>(args, "Id")), A<string>(args, "Password"), A<string>(args, "OldPassword")),
                    "member/search" => Search(A<string>(args, "Name") ?? ""),
                    "member/availableactivity" => RechargeRules,
                    "member/membertype" => MemberTypes,
                    "member/bills" => Bills(args),
                    "member/recharge" => Recharge(FindMember(A<Guid>(args, "MemberId")), A<decimal>(args, "Amount"), A<decimal>(args, "GiftAmount"), A<int>(args, "PayMethod")),
                    "member/prerecharge" => AddBill(FindMember(A<Guid>(args, "MemberId")), 7, A<decimal>(args, "Amount"), 0, A<decimal>(args, "GiveAmount"), A<int>(args, "PayMethod"), "会员预充值").BillNo,
                    "member/paysuccess" => PaySuccess(A<string>(args, "BillNo"), A<decimal>(args, "PaidAmount"), A<int>(args, "PayMethod"), A<string>(args, "TransactionNo")),
                    "member/transaction" => AddBill(FindMember(A<Guid>(args, "MemberId")), 1, A<decimal>(args, "Amount"), -A<decimal>(args, "Amount"), 0, 3, A<string>(args, "Remark")) != null,
                    "member/transfer" => Transfer(FindMember(A<Guid>(args, "MemberId")), FindMember(A<Guid>(args, "ToMemberId"))),
                    "member/revocation" => Revoke(_bills.FirstOrDefault(b => b.Id == args.ToObject<Guid>())),
                    "member/refund" => RefundCard(FindMember(A<Guid>(args, "MemberId"))),
                    "member/orderrefund" => AddBill(FindMember(A<Guid>(args, "MemberId")), 1, -A<decimal>(args, "Amount"), A<decimal>(args, "Amount"), 0, 3, A<string>(args, "OrderNo")) != null,
                    "member/revocationrecharge" => Revoke(_bills.FirstOrDefault(b => b.BillNo == A<string>(args, "BillNo") && b.MemberBillType == 2)),
                    "member/datastatistics" => Statistics(A<DateTime?>(args, "StartDate") ?? DateTime.MinValue, A<DateTime?>(args, "EndDate") ?? DateTime.MaxValue),
                    "tuangou/list" => Platforms,
                    "tuangou/prepare" => Prepare(A<string>(args, "code"), A<string>(args, "encryptedData")),
                    "tuangou/verify" => Verify(A<string[]>(args, "Codes") ?? new string[0], A<string>(args, "OrderNo")),
                    "tuangou/cancel" => CancelVerify(Coupons.Where(c => c.VerifyId != null && c.VerifyId == A<string>(args, "VerifyId")).ToList()),
                    "tuangou/batchcancel" => CancelVerify(Coupons.Where(c => c.VerifyId != null && c.OrderNo == A<string>(args, "OrderNo")).ToList()),
                    "payment/unifiedorder" => UnifiedOrder(A<string>(args, "OrderNo"), A<string>(args, "AuthCode"), A<string>(args, "TotalAmount")),
                    "payment/detail" => PaymentAnswer(FindPayment(args), p => new { rsy_online_order_detail_response = new { pay_state = p.PayState } }),
                    "payment/cancel" => PaymentAnswer(FindPayment(args), p => new { rsy_online_trade_close_response = new { status = ClosePayment(p) ? "success" : "fail" } }),
                    "payment/refund" => PaymentAnswer(_payments.FirstOrDefault(p => p.OrderCode == A<string>(args, "TransactionNo")), p => new { rsy_online_trade_refund_response = Refund(p, A<string>(args, "RefundAmount")) }),
                    _ => throw Fail($"未知接口：{route}", 404)
                };
            }
            finally
            {
                _gate.Release();
            }
        }

        /// <summary>
        /// Test hook: the customer has paid the pending payments of this order. Returns whether one was pending.
        /// </summary>
        public bool MarkPaid(string orderNo)
        {
            _gate.Wait();
            try
            {
                var pending = _payments.Where(p => p.OrderNo == orderNo && p.PayState == 0).ToList();
                pending.ForEach(p => p.PayState = 1);
                return pending.Count > 0;
            }
            finally
            {
                _gate.Release();
            }
        }

        private object Login(string tenant, string userName, string password)
        {
            var account = tenant == Tenant.Code ? Accounts.FirstOrDefault(a => a.UserName == userName) : null;
            return SignIn(account != null && account.Password == password ? account : null, "商户号、账号或密码错误");
        }

        /// <summary>
        /// Makes a random 6-digit code for the account with this phone; the answer stands for the text message.
        /// </summary>
        private string SmsCode(string phone)
        {
            var account = Accounts.FirstOrDefault(a => a.Phone != null && a.Phone == phone) ?? throw Fail("手机号未注册", 404);
            return _smsCodes[account.Phone] = Random.Shared.Next(1000000).ToString("D6");
        }

        /// <summary>
        /// Signs in with the code last sent to this phone; a code is good once.
        /// </summary>
        private object SmsLogin(string phone, string code)
        {
            var valid = phone != null && code != null && _smsCodes.TryGetValue(phone, out var sent) && sent == code && _smsCodes.Remove(phone);
            return SignIn(valid ? Accounts.First(a => a.Phone == phone) : null, "手机号或验证码错误");
        }

        private object SignIn(Account account, string refusal)
        {
            if (account == null)
            {
                return new { Code = -2, Message = refusal };
            }
            var token = Guid.NewGuid().ToString("N");
            _sessions[token] = account;
            return new { Code = 0, Message = "登录成功", Token = token };
        }

        private Tenant OwnTenant(JToken args)
        {
            return A<Guid>(args, "TenantId") == Tenant.Id ? Tenant : throw Fail("无权访问该商户", 403);
        }

        /// <summary>
        /// Publishes the tenant's master data to MQTT topic lsp{tenantId}, one message a record.
        /// </summary>
        private async Task<int> PullAsync()
        {
            var batches = new[] { ("DiningTableArea", 4, Areas), ("DiningTable", 1, Tables), ("DishesClassify", 10, Classifies), ("Dishes", 7, Dishes) };
            var count = 0;
            foreach (var (name, type, records) in batches)
            {
                foreach (var record in records)
                {
                    record["TenantId"] = Tenant.Id;
                    var payload = JsonConvert.SerializeObject(new { Name = name, Type = type, Message = record.ToString(Formatting.None) });
                    await MqttBroker.PublishAsync($"lsp{Tenant.Id}", payload);
                    count++;
                }
            }
            return count;
        }

        private Member FindMember(Guid id)
        {
            return Members.FirstOrDefault(m => m.Id == id) ?? throw Fail("会员不存在", 404);
        }

        private Member WithLevel(Member member)
        {
            member.LevelName = (string)MemberTypes.FirstOrDefault(t => (int)t["Level"] == member.Level)?["Name"];
            return member;
        }

        private Member CreateMember(Member member)
        {
            if (string.IsNullOrWhiteSpace(member.Phone) || Members.Any(m => m.Phone == member.Phone))
            {
                throw Fail("手机号为空或已注册");
            }
            member.Id = member.Id == Guid.Empty ? Guid.NewGuid() : member.Id;
            member.MemberNo = string.IsNullOrEmpty(member.MemberNo) ? $"M{++_sequence:D6}" : member.MemberNo;
            member.Balance = member.GiftBalance = member.Point = 0;
            member.CreationTime = DateTime.Now;
            Members.Add(member);
            return WithLevel(member);
        }

        private List<Member> Search(string name)
        {
            return Members.Where(m => m.Phone.Contains(name) || (m.RealName ?? "").Contains(name)).Select(WithLevel).ToList();
        }

        private static bool ResetPassword(Member member, string password, string oldPassword)
        {
            if (string.IsNullOrEmpty(password) || (!string.IsNullOrEmpty(oldPassword) && oldPassword != member.Paasword))
            {
                throw Fail("原密码错误或新密码为空");
            }
            member.Paasword = password;
            return true;
        }

        private List<Bill> Bills(JToken args)
        {
            var memberId = A<Guid?>(args, "MemberId");
            var start = A<DateTime?>(args, "StartDate") ?? DateTime.MinValue;
            var end = A<DateTime?>(args, "EndDate") ?? DateTime.MaxValue;
            var pageSize = A<int>(args, "PageSize");
            return _bills.Where(b => (memberId == null || b.MemberId == memberId) && b.CreationTime >= start && b.CreationTime <= end)
                .OrderByDescending(b => b.CreationTime).Skip(A<int>(args, "SkipCount")).Take(pageSize > 0 ? pageSize : 10).ToList();
        }

        /// <summary>
        /// Records a bill and moves the member's balance by delta (gift is the gift part of a recharge).
        /// </summary>
        private Bill AddBill(Member member, int type, decimal amount, decimal delta, decimal gift, int payMethod, string remark)
        {
            Move(member, delta, gift);
            var bill = new Bill
            {
                Id = Guid.NewGuid(), BillNo = $"MB{DateTime.Now:yyyyMMdd}{++_sequence:D6}", MemberId = member.Id, MemberName = member.RealName,
                Phone = member.Phone, MemberNo = member.MemberNo, MemberBillType = type, PayMethod = payMethod, Amount = amount, GiftAmount = gift,
                Delta = delta, PaidAmount = amount, Remark = remark, CreationTime = DateTime.Now, PaidDate = type == 7 ? null : DateTime.Now
            };
            _bills.Add(bill);
            return bill;
        }

        private static void Move(Member member, decimal delta, decimal gift)
        {
            if (member.Balance + delta < 0)
            {
                throw Fail("会员余额不足");
            }
            member.Balance += delta;
            member.GiftBalance = Math.Max(0, member.GiftBalance + Math.Sign(delta) * gift);
        }

        private Bill CreateBill(JToken args)
        {
            var type = A<int>(args, "MemberBillType");
            var amount = A<decimal>(args, "Amount");
            decimal.TryParse(A<string>(args, "GiftAmount"), NumberStyles.Number, CultureInfo.InvariantCulture, out var gift);
            var delta = type is 2 or 4 ? amount + gift : type is 1 or 3 or 6 ? -amount : 0;
            return AddBill(FindMember(A<Guid>(args, "MemberId")), type, amount, delta, gift, A<int>(args, "PayMethod"), A<string>(args, "Remark"));
        }

        private decimal Recharge(Member member, decimal amount, decimal gift, int payMethod)
        {
            if (amount <= 0 || gift < 0)
            {
                throw Fail("充值金额无效");
            }
            AddBill(member, 2, amount, amount + gift, gift, payMethod, "会员充值");
            return member.Balance;
        }

        private bool PaySuccess(string billNo, decimal paidAmount, int payMethod, string transactionNo)
        {
            var bill = _bills.FirstOrDefault(b => b.BillNo == billNo && b.MemberBillType == 7) ?? throw Fail("预充值账单不存在或已支付", 404);
            if (paidAmount != bill.Amount)
            {
                throw Fail("支付金额与预充值金额不符");
            }
            bill.Delta = bill.Amount + bill.GiftAmount;
            Move(FindMember(bill.MemberId), bill.Delta, bill.GiftAmount);
            bill.MemberBillType = 2;
            bill.PayMethod = payMethod;
            bill.TransactionNo = transactionNo;
            bill.PaidDate = DateTime.Now;
            return true;
        }

        private bool Transfer(Member from, Member to)
        {
            if (from.Id == to.Id)
            {
                throw Fail("不能转给自己");
            }
            var balance = from.Balance;
            AddBill(from, 3, balance, -balance, 0, 0, $"转出至{to.MemberNo}");
            AddBill(to, 4, balance, balance, 0, 0, $"由{from.MemberNo}转入");
            return true;
        }

        private bool Revoke(Bill bill)
        {
            if (bill == null || bill.MemberBillType == 5)
            {
                throw Fail("账单不存在或已作废", 404);
            }
            Move(FindMember(bill.MemberId), -bill.Delta, bill.GiftAmount);
            bill.MemberBillType = 5;
            return true;
        }

        private bool RefundCard(Member member)
        {
            AddBill(member, 6, member.Balance, -member.Balance, 0, 0, "会员退卡");
            member.GiftBalance = 0;
            return true;
        }

        private object Statistics(DateTime start, DateTime end)
        {
            var bills = _bills.Where(b => b.CreationTime >= start && b.CreationTime <= end).ToList();
            var recharges = bills.Where(b => b.MemberBillType == 2).ToList();
            return new
            {
                OpenCardCount = Members.Count(m => m.CreationTime >= start && m.CreationTime <= end),
                RefundCardCount = bills.Count(b => b.MemberBillType == 6),
                RefundCardAmount = bills.Where(b => b.MemberBillType == 6).Sum(b => b.Amount),
                ChangeCardCount = bills.Count(b => b.MemberBillType == 3),
                ChangeCardAmount = bills.Where(b => b.MemberBillType == 3).Sum(b => b.Amount),
                DepositCount = recharges.Count,
                DepositAmount = recharges.Sum(b => b.Amount),
                GiveAmount = recharges.Sum(b => b.GiftAmount),
                CashPayIncome = recharges.Where(b => b.PayMethod == 2).Sum(b => b.Amount),
                CashPayReChargeCount = recharges.Count(b => b.PayMethod == 2),
                CashPolyIncome = recharges.Where(b => b.PayMethod == 1).Sum(b => b.Amount),
                CashPolyReChargeCount = recharges.Count(b => b.PayMethod == 1)
            };
        }

        private List<object> Prepare(string code, string encryptedData)
        {
            var coupon = Coupons.FirstOrDefault(c => (code != null && c.Code == code) || (encryptedData != null && c.EncryptedCode == encryptedData)) ?? throw Fail("券码不存在", 404);
            if (coupon.VerifyId != null)
            {
                throw Fail("券码已核销");
            }
            return new List<object> { new { verifyToken = Guid.NewGuid().ToString("N"), coupon.Title, coupon.SkuId, coupon.CouponPayAmount, coupon.PayAmount, coupon.CertificateId, coupon.EncryptedCode } };
        }

        private List<object> Verify(string[] codes, string orderNo)
        {
            var coupons = codes.Select(code => Coupons.FirstOrDefault(c => c.Code == code || c.EncryptedCode == code) ?? throw Fail($"券码不存在：{code}", 404)).ToList();
            if (coupons.Count == 0 || coupons.Any(c => c.VerifyId != null))
            {
                throw Fail("券码为空或已核销");
            }
            coupons.ForEach(c => (c.VerifyId, c.OrderNo) = (Guid.NewGuid().ToString("N"), orderNo));
            return coupons.Select(c => (object)new { Result = 0, Msg = "核销成功", c.Code, c.VerifyId, c.CertificateId }).ToList();
        }

        private static bool CancelVerify(List<Coupon> coupons)
        {
            coupons.ForEach(c => (c.VerifyId, c.OrderNo) = (null, null));
            return coupons.Count > 0;
        }

        private object UnifiedOrder(string orderNo, string authCode, string totalAmount)
        {
            if (string.IsNullOrEmpty(orderNo) || string.IsNullOrEmpty(authCode) || !decimal.TryParse(totalAmount, NumberStyles.Number, CultureInfo.InvariantCulture, out _))
            {
                return new { code = 400, message = "订单号、付款码或金额无效" };
            }
            var payment = new Payment { OrderCode = $"PAY{DateTime.Now:yyyyMMdd}{++_sequence:D6}", OrderNo = orderNo, TotalAmount = totalAmount };
            _payments.Add(payment);
            return new { code = 200, message = "success", data = new { rsy_online_barcodepay_response = new { trade_status = "TRADE_PROCESS", order_code = payment.OrderCode, out_trade_no = orderNo, total_amount = totalAmount, sub_msg = "等待用户付款" } } };
        }

        private Payment FindPayment(JToken args)
        {
            return _payments.FirstOrDefault(p => p.OrderCode == A<string>(args, "order_code") || p.OrderNo == A<string>(args, "out_trade_no"));
        }

        private static object PaymentAnswer(Payment payment, Func<Payment, object> data)
        {
            return payment == null ? new { code = 404, message = "支付订单不存在" } : new { code = 200, message = "success", data = data(payment) };
        }

        /// <summary>
        /// Closes a pending payment; a paid one stays paid.
        /// </summary>
        private static bool ClosePayment(Payment payment)
        {
            payment.PayState = payment.PayState == 0 ? 2 : payment.PayState;
            return payment.PayState == 2;
        }

        private static object Refund(Payment payment, string refundAmount)
        {
            var valid = decimal.TryParse(refundAmount, NumberStyles.Number, CultureInfo.InvariantCulture, out var amount) && amount > 0;
            var paid = decimal.Parse(payment.TotalAmount, CultureInfo.InvariantCulture);
            if (payment.PayState != 1 || !valid || payment.Refunded + amount > paid)
            {
                return new { status = "fail", status_msg = payment.PayState != 1 ? "订单未支付，不能退款" : "退款金额无效" };
            }
            payment.Refunded += amount;
            return new { status = "success", status_msg = "退款成功" };
        }

        private static T A<T>(JToken args, string name)
        {
            var value = (args as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase);
            return value == null || value.Type == JTokenType.Null || (value.Type == JTokenType.String && (string)value == "") ? default : value.ToObject<T>();
        }

        private static Exception Fail(string message, int status = 400)
        {
            return new BadHttpRequestException(message, status);
        }
    }

    public class Tenant
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Logo { get; set; }
        public string ServiceIp { get; set; }
        public string DeviceCode { get; set; }
    }

    public class Account
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Phone { get; set; }
        public string RealName { get; set; }
        public string[] Roles { get; set; }
        public JToken Configuration { get; set; }
        public JToken RoleMenus { get; set; }
    }

    public class Member
    {
        public Guid Id { get; set; }
        public string Phone { get; set; }
        public string RealName { get; set; }
        public string Paasword { get; set; }
        public int Sex { get; set; }
        public string Birthday { get; set; }
        public string Remark { get; set; }
        public decimal Balance { get; set; }
        public decimal GiftBalance { get; set; }
        public decimal Point { get; set; }
        public string MemberNo { get; set; }
        public int Level { get; set; }
        public string LevelName { get; set; }
        public DateTime CreationTime { get; set; }

        /// <summary>The password is never answered.</summary>
        public bool ShouldSerializePaasword()
        {
            return false;
        }
    }

    /// <summary>
    /// Member bill. Types: 1 consume, 2 recharge, 3 transfer out, 4 transfer in, 5 voided, 6 card refund, 7 pre-recharge.
    /// </summary>
    public class Bill
    {
        public Guid Id { get; set; }
        public string BillNo { get; set; }
        public Guid MemberId { get; set; }
        public string MemberName { get; set; }
        public string Phone { get; set; }
        public string MemberNo { get; set; }
        public int MemberBillType { get; set; }
        public int PayMethod { get; set; }
        public decimal Amount { get; set; }
        public decimal GiftAmount { get; set; }
        /// <summary>Balance change it made (undone when voided)</summary>
        public decimal Delta { get; set; }
        public decimal PaidAmount { get; set; }
        public string Remark { get; set; }
        public string TransactionNo { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime? PaidDate { get; set; }
    }

    public class Coupon
    {
        public string Code { get; set; }
        public string EncryptedCode { get; set; }
        public string Title { get; set; }
        public string SkuId { get; set; }
        public string CertificateId { get; set; }
        /// <summary>Face value in cents</summary>
        public decimal CouponPayAmount { get; set; }
        /// <summary>Price paid in cents</summary>
        public decimal PayAmount { get; set; }
        public string VerifyId { get; set; }
        public string OrderNo { get; set; }
    }

    /// <summary>
    /// Gateway payment. PayState: 0 pending, 1 paid, 2 closed.
    /// </summary>
    public class Payment
    {
        public string OrderCode { get; set; }
        public string OrderNo { get; set; }
        public string TotalAmount { get; set; }
        public int PayState { get; set; }
        public decimal Refunded { get; set; }
    }
}
