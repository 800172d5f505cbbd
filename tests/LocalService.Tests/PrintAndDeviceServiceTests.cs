/*
 * Tests for the payment-method, deposit, print-device, purpose-rule, print-task, template,
 * custom-print and peripheral services, each run against its own provider from
 * AppServices.SignedIn(). The tests do not rely on seeded printers, templates or orders. They
 * create them through the private helpers: AddPrinterAsync adds uniquely named printers,
 * SaveTemplateAsync stores templates, and OrderAsync writes a table, order and dish rows straight
 * into the repositories. Results are checked in three places: the service return values, the
 * repositories, and the print jobs that StandIns.PosLogAsync finds in the shared log. Printer
 * names carry a fresh GUID, so PrintedAsync only picks up jobs from the current test, even when
 * other tests write to the same log.
 */
using Common;
using Common.Enums;
using Entitys;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Repository;
using Repositorys;
using Services.Dto;
using Services.Dto.CustomPrint;
using Services.Dto.CustomPrintTemplate;
using Services.Dto.Deposit;
using Services.Dto.Dishes;
using Services.Dto.PaymentMethod;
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
    /// Payment methods, deposits, printers and their rules, print tasks, templates, custom printing and peripherals (S20, S24–S30).
    /// </summary>
    public class PrintAndDeviceServiceTests
    {
        [Fact]
        public async Task PaymentMethod_SaveAndList()
        {
            var provider = AppServices.SignedIn();
            var methods = provider.GetService<IPaymentMethodService>();
            // The cash method is the only one with Status 1 and gets Sort 2, so the assertions
            // below can tell the status filter apart from the ordering.
            var cash = new PaymentMethodDto { Id = Guid.NewGuid(), Name = "现金", Type = 2, Sort = 2, Status = 1, IsClientDisplay = true };
            Assert.True(await methods.SaveOrUpdateAsync(cash));
            Assert.True(await methods.SaveOrUpdateAsync(new PaymentMethodDto { Id = Guid.NewGuid(), Name = "挂账", Type = 100, Sort = 1, Status = 0, IsCustom = true, IsClientDisplay = true }));
            cash.Name = "人民币";
            // Saving again under the same Id is expected to rename the stored method, not add a
            // third one.
            Assert.True(await methods.SaveOrUpdateAsync(cash));

            // With false both methods come back, the Sort 1 method first and the Sort 2 method
            // second. The cash entry appears under its new name.
            Assert.Equal(new[] { "挂账", "人民币" }, (await methods.GetListAsync(false)).Select(x => x.Name));
            // With true, only the Status 1 method is returned.
            Assert.Equal("人民币", Assert.Single(await methods.GetListAsync(true)).Name);
        }

        [Fact]
        public async Task Deposit_SubmitTakeOutListLogsAndTickets()
        {
            var provider = AppServices.SignedIn();
            // The printer is enabled so both of its purpose rules can route the deposit and
            // take-out tickets. The two templates fix which attributes each ticket carries.
            var printer = await AddPrinterAsync(provider, true);
            await SaveTemplateAsync(provider, TicketType.Deposit, "ddh", "jcrxm", "fwy");
            await SaveTemplateAsync(provider, TicketType.DepositTakeOut, "ddh");
            var deposits = provider.GetService<IDepositService>();
            Guid wine = Guid.NewGuid(), spirit = Guid.NewGuid();
            Assert.True(await deposits.SubmitAsync(new DepositSubmitDto
            {
                Name = "张三",
                Phone = "13800000001",
                DayCount = 3,
                Dishes = new List<DepositDishesDto>
                {
                    new DepositDishesDto { DishesId = wine, DishesName = "红酒", Count = 5, EmployeeId = YtSession<Guid>.Id },
                    new DepositDishesDto { DishesId = spirit, DishesName = "白酒", Count = 2, DishesUnit = "瓶" },
                },
            }));
            // Submitting one form is expected to create exactly one deposit header.
            var deposit = Assert.Single(await provider.GetService<DepositRepository>().GetListAsync());
            Assert.Equal(DepositStatus.InProgress, deposit.Status);
            // A DayCount of 3 must put EndDate three days after StartDate, compared to two decimal
            // places.
            Assert.Equal(3, (deposit.EndDate - deposit.StartDate).TotalDays, 2);
            var rows = await provider.GetService<DepositDishesRepository>().GetListAsync();
            // Both rows carry the signed-in employee's name, including the second row, which was
            // submitted with no EmployeeId.
            Assert.All(rows, x => Assert.Equal("管理员", x.EmployeeName));
            // The wine row was submitted without a unit and is expected to default to 份. The
            // spirit row keeps the 瓶 it was given.
            Assert.Equal("份", rows.Single(x => x.DishesId == wine).DishesUnit);
            // rows[0] may be either dish, so this relies on both rows of one submission sharing a
            // single group.
            var group = rows[0].Group;

            // Taking 2 of the 5 wines leaves 3, and the deposit stays in progress.
            Assert.True(await deposits.TakeOutAsync(TakeOut(deposit.Id, group, wine, 2)));
            Assert.Equal(3, await deposits.CalculateOneResidueAsync(deposit.Id, group, wine));
            var listed = Assert.Single(await deposits.GetListAsync(new DepositRequestDto()));
            Assert.Equal(DepositStatus.InProgress, listed.Status);
            // The listing shows the remaining counts (wine 5 − 2 = 3, spirit untouched at 2), not
            // the submitted ones.
            Assert.Equal(new[] { ("红酒", 3m), ("白酒", 2m) }, listed.Dishes.Select(x => (x.DishesName, x.Count)));
            // The in-progress log entry renders each submitted dish as name, X, count and unit,
            // using the original 5 and the defaulted unit.
            Assert.Equal(new[] { "红酒 X5份", "白酒 X2瓶" }, listed.Log.Single(x => x.OperationType == DepositOperationType.InProgress).Content);
            // Two log entries are expected: the submission and the one take-out.
            Assert.Equal(2, listed.Log.Count);
            var takeOutLog = Assert.Single(await deposits.GetDepositLogListAsync(new DepositRequestDto { Status = DepositStatus.Take }));
            // The take-out log row records who deposited, which dish, and the quantity taken (2).
            Assert.Equal(("张三", "红酒", 2m), (takeOutLog.Name, takeOutLog.DishesName, takeOutLog.Count));
            // The phone keyword must match this deposit's log rows, and three are expected here.
            Assert.Equal(3, (await deposits.GetDepositLogListAsync(new DepositRequestDto { Keyword = "138" })).Count);

            // 寄存单与取出单各一张到前台，并记为打印任务
            var jobs = await PrintedAsync(printer.Name, 2);
            // Jobs arrive in no fixed order, so each ticket is picked out by its TicketType.
            var job = jobs.Single(x => x.message.TicketType == (int)TicketType.Deposit);
            var ticket = job.message;
            Assert.Equal(1, job.copies);
            // Attribute values follow the template's attribute order: deposit number, depositor
            // name, then the signed-in employee's name.
            Assert.Equal(new[] { deposit.DepositNo, "张三", "管理员" }, ticket.Attributes.Select(x => x.value));
            // The deposit ticket lists the quantities as submitted (5 and 2), not the residue left
            // after the later take-out.
            Assert.Equal(new[] { ("红酒", 5m), ("白酒", 2m) }, ticket.Dishes.Select(x => (x.cpm, x.sl)));
            // The take-out ticket carries only the dish and quantity taken in that call.
            Assert.Equal(("红酒", 2m), jobs.Single(x => x.message.TicketType == (int)TicketType.DepositTakeOut).message.Dishes.Select(x => (x.cpm, x.sl)).Single());
            // Each printed ticket is also stored as a print task keyed by the deposit number, two
            // in total.
            Assert.Equal(2, (await provider.GetService<PrintTaskRepository>().GetListAsync(x => x.OrderNo == deposit.DepositNo)).Count);
        }

        [Fact]
        public async Task Deposit_ResidueRuleOverdueAndRefusals()
        {
            var provider = AppServices.SignedIn();
            var deposits = provider.GetService<IDepositService>();
            var wine = Guid.NewGuid();
            // No printer is added in this test, so only the stored deposit state is checked.
            await deposits.SubmitAsync(new DepositSubmitDto { Name = "李四", DayCount = 1, Dishes = new List<DepositDishesDto> { new DepositDishesDto { DishesId = wine, DishesName = "红酒", Count = 5 } } });
            var deposit = Assert.Single(await provider.GetService<DepositRepository>().GetListAsync());
            var group = Assert.Single(await provider.GetService<DepositDishesRepository>().GetListAsync()).Group;

            // 分两次取完：第一次后仍在寄存，取完后为已取出，余量为空
            await deposits.TakeOutAsync(TakeOut(deposit.Id, group, wine, 2));
            Assert.Equal(DepositStatus.InProgress, (await provider.GetService<DepositRepository>().GetByIdAsync(deposit.Id)).Status);
            // After taking 2 of 5, CalculateResidueAsync returns one entry with 3 left.
            Assert.Equal(3, Assert.Single(await deposits.CalculateResidueAsync(deposit.Id)).Count);
            await deposits.TakeOutAsync(TakeOut(deposit.Id, group, wine, 3));
            // Taking the remaining 3 brings the residue to zero, which is expected to move the
            // deposit to Take.
            Assert.Equal(DepositStatus.Take, (await provider.GetService<DepositRepository>().GetByIdAsync(deposit.Id)).Status);
            // Dishes with nothing left drop out of the residue list entirely.
            Assert.Empty(await deposits.CalculateResidueAsync(deposit.Id));
            var taken = Assert.Single(await deposits.GetListAsync(new DepositRequestDto { Status = DepositStatus.Take }));
            Assert.Empty(taken.Dishes);
            // Three log entries: the submission plus two take-outs.
            Assert.Equal(3, taken.Log.Count);

            // 过期的寄存在列表中标为已过期
            await deposits.SubmitAsync(new DepositSubmitDto { Name = "王五", DayCount = -1, Dishes = new List<DepositDishesDto> { new DepositDishesDto { DishesId = wine, DishesName = "红酒", Count = 1 } } });
            // The test lists everything once before filtering by Overdue. That way any status
            // update made while listing has run before the Overdue filter is queried. A DayCount
            // of -1 puts EndDate before StartDate.
            await deposits.GetListAsync(new DepositRequestDto());
            // Only the second deposit is overdue; the first is already in the Take state.
            Assert.Equal("王五", Assert.Single(await deposits.GetListAsync(new DepositRequestDto { Status = DepositStatus.Overdue })).Name);

            // A submission with no dishes is refused with a CustomException carrying this message.
            Assert.Equal("请先选择寄存菜品后提交", (await Assert.ThrowsAsync<CustomException>(() => deposits.SubmitAsync(new DepositSubmitDto { Name = "赵六" }))).Message);
            // Taking out from a deposit id that does not exist is refused, even with a valid group
            // and dish.
            Assert.Equal("寄存记录不存在", (await Assert.ThrowsAsync<CustomException>(() => deposits.TakeOutAsync(TakeOut(Guid.NewGuid(), group, wine, 1)))).Message);
        }

        [Fact]
        public async Task PrintDevice_AddModifyStopEnableTestTicketDelete()
        {
            var provider = AppServices.SignedIn();
            var devices = provider.GetService<IPrintDeviceService>();
            // Version defaults to 1 here, and the rules are left disabled.
            var device = await AddPrinterAsync(provider, false);
            var id = device.Id.Value;
            Assert.Equal(PrintDeviceStatus.Enable, device.Status);
            // Adding a device creates two default purpose rules, ordered here by PurposeType, with
            // these ticket-type lists.
            Assert.Equal(new[] { "1,2,3,4,5,6,7,8,13", "6,9,10,11,12" }, device.PurposeTactics.OrderBy(x => x.PurposeType).Select(x => x.Tickets));
            // The kitchen rule created on add has IsMerge switched on.
            Assert.True(device.PurposeTactics.Single(x => x.PurposeType == PrintDevicePurposeType.Kitchen).IsMerge);
            // 标签打印机的后厨用途只配 3、9 两种小票
            Assert.True(await devices.AddAsync(new PrintDeviceDto { Name = "标签", DeviceType = PrintDeviceType.LabelPrinting, Width = 40, Height = 30, Version = 1 }));
            // The label printer's kitchen rule stores its tickets as JSON in TicketConfig, read
            // back here as PrintDevicePurposeTacticsConfigDto entries.
            var label = (await devices.GetListAsync()).Single(x => x.Name == "标签").PurposeTactics.Single(x => x.PurposeType == PrintDevicePurposeType.Kitchen);
            Assert.Equal(new[] { 3, 9 }, JsonConvert.DeserializeObject<List<PrintDevicePurposeTacticsConfigDto>>(label.TicketConfig).Select(x => x.TicketType));
            // The label printer is removed so the later single-device assertions see only the
            // first printer.
            await devices.DeleteAsync(label.DeviceId);

            var name = device.Name;
            device.Name = "改名";
            device.DisplayName = "后厨";
            device.Width = 58;
            // Modify is called with a new Name, DisplayName and Width.
            Assert.True(await devices.Modify(device));
            var modified = Assert.Single(await devices.GetListAsync());
            // Name keeps its original value while DisplayName and Width take the new ones, so
            // Modify does not change Name.
            Assert.Equal((name, "后厨", 58), (modified.Name, modified.DisplayName, modified.Width));

            Assert.True(await devices.StopAsync(id));
            // Stop and Enable toggle the status between UnEnable and Enable. Each call returns
            // true.
            Assert.Equal(PrintDeviceStatus.UnEnable, Assert.Single(await devices.GetListAsync()).Status);
            Assert.True(await devices.EnableAsync(id));
            Assert.Equal(PrintDeviceStatus.Enable, Assert.Single(await devices.GetListAsync()).Status);

            // 测试单经打印队列到前台
            Assert.True(await devices.SendTestTicketPrintTaskAsync(id));
            // The test ticket is queued under the printer's original name, which is why name is
            // used here rather than device.Name.
            var job = Assert.Single(await PrintedAsync(name, 1));
            // The first attribute holds the test-slip title. The attribute named kd carries 58,
            // the width set by Modify.
            Assert.Equal("测试单", job.message.Attributes[0].value);
            Assert.Equal("58", job.message.Attributes.Single(x => x.name == "kd").value);

            Assert.True(await devices.DeleteAsync(id));
            Assert.Empty(await devices.GetListAsync());
            // Deleting a device also removes its purpose-rule rows.
            Assert.Empty(await provider.GetService<PrintDevicePurposeTacticsRepository>().GetListAsync());
        }

        [Fact]
        public async Task PurposeTactics_SetGetStatusAndUsableLists()
        {
            var provider = AppServices.SignedIn();
            var tactics = provider.GetService<IPrintDevicePurposeTacticsService>();
            // direct is added with version 0 and extender with the default version 1. Both start
            // with their rules disabled.
            var direct = await AddPrinterAsync(provider, false, 0);
            var extender = await AddPrinterAsync(provider, false);
            Guid hall = Guid.NewGuid(), room = Guid.NewGuid();
            // This rule limits table orders to the hall table. Its config asks for 2 copies of
            // ticket type 1.
            Assert.True(await tactics.SettingAsync(new PrintDevicePurposeTacticsDto { DeviceId = extender.Id.Value, PurposeType = PrintDevicePurposeType.TableOrder, Areas = hall.ToString(), IsMerge = true, TicketConfig = "[{\"TicketType\":1,\"CopiesNumber\":2}]" }));
            var rule = await tactics.GetAsync(extender.Id.Value, PrintDevicePurposeType.TableOrder);
            // GetAsync returns the saved area and merge flag, with the device's name filled in.
            Assert.Equal((hall.ToString(), true, extender.Name), (rule.Areas, rule.IsMerge, rule.DeviceName));

            var settlement = new PrintDevicePurposeTacticsMatchingDto { TicketType = TicketType.SettlementTicket, TableId = hall };
            // The new rule is still disabled, so nothing matches yet.
            Assert.Empty(await tactics.GetUsablePurposeTacticsListV1Async(settlement));
            Assert.True(await tactics.SetStatusAsync(new PrintDevicePurposeStatusSettingDto { Id = rule.Id.Value, Status = true }));
            var usable = Assert.Single(await tactics.GetUsablePurposeTacticsListV1Async(settlement));
            // SetCopiesNumber reads CopiesNumber from TicketConfig. The settlement ticket matches
            // the entry with 2 copies.
            usable.SetCopiesNumber(TicketType.SettlementTicket);
            Assert.Equal((extender.Name, 2), (usable.DeviceName, usable.CopiesNumber));
            // An empty JSON array and a JSON null both make SetCopiesNumber fall back to 1 copy.
            foreach (var config in new[] { "[]", "null" })
            {
                usable.TicketConfig = config;
                usable.SetCopiesNumber(TicketType.SettlementTicket);
                Assert.Equal(1, usable.CopiesNumber);
            }
            // Matching fails for a table outside the rule's Areas.
            Assert.Empty(await tactics.GetUsablePurposeTacticsListV1Async(new PrintDevicePurposeTacticsMatchingDto { TicketType = TicketType.SettlementTicket, TableId = room }));
            // Matching also fails for a ticket type the rule does not handle.
            Assert.Empty(await tactics.GetUsablePurposeTacticsListV1Async(new PrintDevicePurposeTacticsMatchingDto { TicketType = TicketType.DishesDetailTicket, TableId = hall }));

            // 直连打印机（版本 0）只在旧列表中，小票宽度减 18；启用后厨用途后进入可用打印机列表
            foreach (var item in await tactics.GetListAsync(direct.Id.Value))
            {
                // This switches on every rule of the version-0 printer, including its kitchen
                // rule.
                await tactics.SetStatusAsync(new PrintDevicePurposeStatusSettingDto { Id = item.Id.Value, Status = true });
            }
            // The older matching call returns only the version-0 printer, even though the
            // extender's rule is also enabled. The extender was added with width 80, so the
            // expected width is 80 − 18 = 62, returned as a string.
            var plain = Assert.Single(await tactics.GetUsablePurposeTacticsListAsync(settlement));
            Assert.Equal((direct.Name, "62"), (plain.DeviceName, plain.Width));
            // Only the version-0 printer is in the enabled printer list. The extender has no
            // kitchen rule switched on.
            Assert.Equal(direct.Name, Assert.Single(await provider.GetService<IPrintDeviceService>().GetEnableListAsync()).Name);

            // 停用的打印机不再可用
            await provider.GetService<IPrintDeviceService>().StopAsync(extender.Id.Value);
            // Once its device is stopped, the extender's rule no longer matches, even though the
            // rule itself stays enabled.
            Assert.Empty(await tactics.GetUsablePurposeTacticsListV1Async(settlement));
        }

        [Fact]
        public async Task PrintTask_AddNotifyListAndReSend()
        {
            var provider = AppServices.SignedIn();
            var tasks = provider.GetService<IPrintTaskService>();
            // A unique device name keeps PrintedAsync from matching jobs that other tests wrote to
            // the shared log.
            var name = "P" + Guid.NewGuid().ToString("N");
            var id = Guid.NewGuid();
            var content = JsonConvert.SerializeObject(new ClientPrintModel<CustomPrintTemplateDto> { id = id, deviceName = name, message = new CustomPrintTemplateDto { Name = "结账单" } });
            // The task is added directly, with its content already serialised as a client print
            // model.
            Assert.True(await tasks.AddAsync(new PrintTaskDto { Id = id, DeviceId = Guid.NewGuid(), Name = name, OrderNo = "202501010001", TicketType = 1, Content = content, Details = "宫保鸡丁" }));
            // A status notification writes Status and Reason onto the stored task with the same
            // Id.
            Assert.True(await tasks.StatusNotificationAsync(new PrintStatusNotificationDto { Id = id, Status = true, Reason = "已打印" }));
            var row = await provider.GetService<PrintTaskRepository>().GetByIdAsync(id);
            Assert.Equal((true, "已打印"), (row.Status, row.Reason));

            // Resending creates a new task instead of reprinting the original row.
            Assert.True(await tasks.ReSendPrintTaskAsync(new ReSendPrintTaskDto { Id = id }));
            // The order-number filter matches on a substring, so 0101 finds both the original and
            // the resent copy.
            var listed = await tasks.GetListAsync(new PrintTaskRequestDto { OrderNo = "0101" });
            Assert.Equal(2, listed.Count);
            // Both tasks have TicketType 1 and report 结账单 as their type name.
            Assert.All(listed, x => Assert.Equal("结账单", x.TicketTypeName));
            var copy = listed.Single(x => x.IsReSend);
            // The copy records the original task's Id as SourceTaskId.
            Assert.Equal(id, (await provider.GetService<PrintTaskRepository>().GetByIdAsync(copy.Id)).SourceTaskId);
            // The resent job reaches the client under the copy's Id, not the original's.
            Assert.Equal(copy.Id, Assert.Single(await PrintedAsync(name, 1)).id);
            // Filtering by a ticket type that neither task has returns nothing.
            Assert.Empty(await tasks.GetListAsync(new PrintTaskRequestDto { TicketType = (int)TicketType.DishesDetailTicket }));
        }

        [Fact]
        public async Task CustomPrintTemplate_SaveListAndGetByTicketType()
        {
            var provider = AppServices.SignedIn();
            var templates = provider.GetService<ICustomPrintTemplateService>();
            var settlement = Template(TicketType.SettlementTicket, "ddh");
            Assert.True(await templates.SaveOrUpdateAsync(settlement));
            settlement.Name = "新结账单";
            // Saving the same template Id again renames it in place, leaving one template.
            Assert.True(await templates.SaveOrUpdateAsync(settlement));
            Assert.Equal("新结账单", Assert.Single(await templates.GetListAsync()).Name);
            // Templates are looked up by ticket type and classify. Classify 1 finds the saved
            // template with its single attribute.
            Assert.Equal("ddh", Assert.Single((await templates.GetTemplateDataAsync(TicketType.SettlementTicket, 1)).Attributes).name);
            // No template is stored with classify 2 yet.
            Assert.Null(await templates.GetTemplateDataAsync(TicketType.SettlementTicket, 2));

            // 整体保存替换全部模板；停用的模板取不到
            var label = Template(TicketType.SettlementTicket, "zh");
            // The label template shares the ticket type but uses classify 2, and the dishes-detail
            // template is disabled.
            label.Classify = 2;
            var disabled = Template(TicketType.DishesDetailTicket);
            disabled.Status = false;
            // The list overload replaces the whole set, so the earlier classify-1 template is gone
            // afterwards.
            Assert.True(await templates.SaveOrUpdateAsync(new List<CustomPrintTemplateDto> { label, disabled }));
            Assert.Equal(2, (await templates.GetListAsync()).Count);
            // The lookup by type and classify now misses classify 1 and finds the new classify-2
            // template.
            Assert.Null(await templates.GetTemplateDataAsync(TicketType.SettlementTicket, 1));
            Assert.Equal(label.Id, (await templates.GetTemplateDataAsync(TicketType.SettlementTicket, 2)).Id);
            // Templates saved with Status false are kept in the list but not returned by the
            // lookup.
            Assert.Null(await templates.GetTemplateDataAsync(TicketType.DishesDetailTicket, 1));
        }

        [Fact]
        public async Task CustomPrint_OrderTicketsReachFrontAndKitchen()
        {
            var provider = AppServices.SignedIn();
            // The enabled printer has both its default rules on, so the settlement ticket and the
            // kitchen ticket each find a route to it.
            var printer = await AddPrinterAsync(provider, true);
            await SaveTemplateAsync(provider, TicketType.SettlementTicket, "zh", "ddh", "yfje", "zffs");
            await SaveTemplateAsync(provider, TicketType.DishesDetailTicket, "ddh");
            // Type 2 matches the PayMethod set by OrderAsync, so the settlement ticket can show
            // this method's name.
            await provider.GetService<IPaymentMethodService>().SaveOrUpdateAsync(new PaymentMethodDto { Id = Guid.NewGuid(), Name = "现金", Type = 2, Status = 1 });
            Guid chicken = Guid.NewGuid(), pork = Guid.NewGuid();
            // Two rows of the same chicken dish share one OrderDishesGroup, so they can merge into
            // one line.
            var (order, dishes) = await OrderAsync(provider, (chicken, "宫保鸡丁", 38m), (chicken, "宫保鸡丁", 38m), (pork, "鱼香肉丝", 32m));

            var print = provider.GetService<ICustomPrintService>();
            foreach (var type in new[] { TicketType.SettlementTicket, TicketType.DishesDetailTicket })
            {
                // Id carries the dining table of the order.
                Assert.True(await print.SendAsync(new CustomPrintSendDto { TicketType = type, OrderNo = order.OrderNo, Id = order.DiningTableId }, dishes));
            }

            // 结账单走前台用途，厨房分单走后厨用途（合并同组菜品），都到前台并记为打印任务
            var jobs = await PrintedAsync(printer.Name, 2);
            // PrintedAsync waits until at least two jobs appear. This pins the count at exactly
            // two.
            Assert.Equal(2, jobs.Count);
            var settlement = jobs.Single(x => x.message.TicketType == (int)TicketType.SettlementTicket);
            // Values follow the template's attribute order: table name, order number, total 38 +
            // 38 + 32 = 108, and the payment method's name.
            Assert.Equal(new[] { "A01", order.OrderNo, "108", "现金" }, settlement.message.Attributes.Select(x => x.value));
            Assert.Equal(1, settlement.copies);
            foreach (var job in jobs)
            {
                // On both tickets the two chicken rows merge into a count of 2, and pork stays at
                // 1.
                Assert.Equal(new[] { ("宫保鸡丁", 2m), ("鱼香肉丝", 1m) }, job.message.Dishes.Select(x => (x.cpm, x.sl)));
            }
            var tasks = await provider.GetService<PrintTaskRepository>().GetListAsync(x => x.OrderNo == order.OrderNo);
            // One print task per ticket sent, with ticket types 1 and 9.
            Assert.Equal(new[] { 1, 9 }, tasks.Select(x => x.TicketType).OrderBy(x => x));
            // Details lists the distinct dish names, comma-joined.
            Assert.All(tasks, x => Assert.Equal("宫保鸡丁,鱼香肉丝", x.Details));

            // 没有菜品（如未点菜就转台）或其他类型的列表：不出单，也不报错
            var transfer = new CustomPrintSendDto { TicketType = TicketType.Transfer, OrderNo = order.OrderNo, Id = order.DiningTableId };
            // An empty dish list is accepted and returns true.
            Assert.True(await print.SendAsync(transfer, new List<OrderDishes>()));
            // A list of another element type is also accepted and returns true.
            Assert.True(await print.SendAsync(transfer, new List<string>()));
        }

        [Fact]
        public async Task CustomPrint_KitchenSplitByClassify()
        {
            var provider = AppServices.SignedIn();
            var printer = await AddPrinterAsync(provider, true);
            // The template asks for the attributes pjmc and dyflmc, which identify each split
            // ticket.
            await SaveTemplateAsync(provider, TicketType.DishesDetailTicket, "pjmc", "dyflmc");
            var tactics = provider.GetService<IPrintDevicePurposeTacticsService>();
            var kitchen = await tactics.GetAsync(printer.Id.Value, PrintDevicePurposeType.Kitchen);
            // This turns on both split flags of the kitchen rule before saving it back.
            kitchen.IsSplit = kitchen.IsClassSplit = true;
            await tactics.SettingAsync(kitchen);
            var dishesService = provider.GetService<IDishesService>();
            Guid chicken = Guid.NewGuid(), cucumber = Guid.NewGuid();
            // Each dish gets its own new classify, so splitting by classify must yield one ticket
            // per dish.
            foreach (var (id, name, classify) in new[] { (chicken, "宫保鸡丁", "热菜"), (cucumber, "拍黄瓜", "凉菜") })
            {
                var classifyId = Guid.NewGuid();
                await dishesService.SyncDishesClassifyAsync(new DishesClassifyDto { Id = classifyId, Name = classify });
                // The dishes and classifies are synced through the dishes service so the print
                // service can resolve each dish's classify.
                await dishesService.SyncDishesAsync(new DishesSyncDto { Id = id, Name = name, DishesClassifyId = classifyId, Status = 1, DishesSpecification = new List<DishesSpecificationDto> { new DishesSpecificationDto { Id = Guid.NewGuid(), Name = "标准", BasicPrice = 10 } }, DishesPracticeRelation = new List<DishesPracticeDto>(), DishesProcessingRelation = new List<DishesProcessingDto>() });
            }
            var (order, dishes) = await OrderAsync(provider, (chicken, "宫保鸡丁", 38m), (cucumber, "拍黄瓜", 12m));

            // 按分类分单：每个分类一张厨打分单，带分类名，只含本类菜品
            await provider.GetService<ICustomPrintService>().SendAsync(new CustomPrintSendDto { TicketType = TicketType.DishesDetailTicket, OrderNo = order.OrderNo, Id = order.DiningTableId }, dishes);
            // Two jobs are expected, one per classify.
            var jobs = await PrintedAsync(printer.Name, 2);
            // Both sides are sorted because the split jobs arrive in no fixed order. Each job must
            // hold exactly one dish, and dyflmc must name its own classify.
            Assert.Equal(new[] { "热菜:宫保鸡丁", "凉菜:拍黄瓜" }.OrderBy(x => x), jobs.Select(x => x.message.Attributes.Single(a => a.name == "dyflmc").value + ":" + Assert.Single(x.message.Dishes).cpm).OrderBy(x => x));
            // Every split job carries 厨打分单 in its pjmc attribute.
            Assert.All(jobs, x => Assert.Equal("厨打分单", x.message.Attributes.Single(a => a.name == "pjmc").value));
        }

        [Fact]
        public async Task CustomPrint_TemporaryDishPrintsOnceOnItsPrinter()
        {
            var provider = AppServices.SignedIn();
            var printer = await AddPrinterAsync(provider, true);
            await SaveTemplateAsync(provider, TicketType.DishesDetailTicket, "ddh");
            var soup = Guid.NewGuid();
            var (order, dishes) = await OrderAsync(provider, (soup, "时价汤", 20m), (soup, "时价汤", 20m));
            // Both rows of the same dish are marked temporary and bound to this printer.
            dishes.ForEach(x => (x.IsTemporaryDishes, x.PrintDeviceId) = (true, printer.Id));
            // The rows are saved so the stored dishes carry the same flags as the list passed to
            // SendAsync.
            await provider.GetService<OrderDishesRepository>().UpdateRangeAsync(dishes);

            await provider.GetService<ICustomPrintService>().SendAsync(new CustomPrintSendDto { TicketType = TicketType.DishesDetailTicket, OrderNo = order.OrderNo, Id = order.DiningTableId }, dishes);
            // Exactly one task is expected for the temporary dish, whose Details is just its name.
            var task = Assert.Single(await provider.GetService<PrintTaskRepository>().GetListAsync(x => x.OrderNo == order.OrderNo && x.Details == "时价汤"));
            // Inside that task the two rows appear as a single line with count 2.
            Assert.Equal(("时价汤", 2m), JsonConvert.DeserializeObject<ClientPrintModel<CustomPrintTemplateDto>>(task.Content).message.Dishes.Select(x => (x.cpm, x.sl)).Single());
        }

        [Fact]
        public async Task Peripheral_AddModifyStopEnableOpenCashBoxDelete()
        {
            var provider = AppServices.SignedIn();
            var peripherals = provider.GetService<IPeripheralService>();
            Assert.True(await peripherals.AddAsync(new PeripheralDto { Name = "钱箱", PeripheralType = PeripheralType.CashBoxDriver, Port = "COM1" }));
            // Asking for PeripheralType.Empty returns all peripherals, and passing null returns
            // the same single entry.
            var box = Assert.Single(await peripherals.GetListAsync(PeripheralType.Empty));
            Assert.Equal(box.Id, Assert.Single(await peripherals.GetListAsync(null)).Id);
            // A newly added peripheral starts enabled.
            Assert.True(box.Status);
            // The port is deliberately written as LTP7 so the later open-box log line shows it
            // converted to LPT7.
            box.Port = "LTP7";
            box.ModelNumber = "X1";
            Assert.True(await peripherals.Modify(box));
            // GetInfoAsync returns the cash-box driver entry by type, showing the modified port
            // and model.
            var info = await peripherals.GetInfoAsync(PeripheralType.CashBoxDriver);
            Assert.Equal(("LTP7", "X1"), (info.Port, info.ModelNumber));

            // 停用的钱箱视为未配置；启用后开箱指令（LTP 改为 LPT）到前台
            Assert.True(await peripherals.StopAsync(box.Id.Value));
            // Listing by type still includes the stopped box, with Status false.
            Assert.False(Assert.Single(await peripherals.GetListAsync(PeripheralType.CashBoxDriver)).Status);
            // Opening the cash box with the only box stopped throws a CustomException.
            await Assert.ThrowsAsync<CustomException>(() => peripherals.OpenCashBoxAsync());
            Assert.True(await peripherals.EnableAsync(box.Id.Value));
            // The count is taken first because the log file is shared and may already hold earlier
            // open-box lines.
            var before = CashBoxLines();
            Assert.True(await peripherals.OpenCashBoxAsync());
            // Exactly one new cashbox line with the corrected port name is expected.
            Assert.Equal(before + 1, CashBoxLines());

            Assert.True(await peripherals.DeleteAsync(box.Id.Value));
            Assert.Empty(await peripherals.GetListAsync(PeripheralType.Empty));
        }

        /// <summary>
        /// A dine-in order on a new table "A01", one order row per dish given (same dish, same group).
        /// </summary>
        private static async Task<(OrderInfo, List<OrderDishes>)> OrderAsync(ServiceProvider provider, params (Guid Id, string Name, decimal Price)[] items)
        {
            // Each call creates a new table and order, so tests do not share orders.
            var table = new DiningTable { Id = Guid.NewGuid(), Name = "A01" };
            await provider.GetService<DiningTableRepository>().InsertAsync(table);
            // The order number comes from the current tick count. PayMethod 2 is the type that the
            // custom-print test gives to its cash method.
            var order = new OrderInfo { Id = Guid.NewGuid(), OrderNo = DateTime.Now.Ticks.ToString(), DiningTableId = table.Id, OrderType = OrderType.Foreground, PayMethod = 2 };
            await provider.GetService<OrderInfoRepository>().InsertAsync(order);
            // OrderDishesGroup is the dish id, so repeated dishes fall into one group.
            // Specifications and DishesProcessing are stored as empty JSON arrays.
            var dishes = items.Select(x => new OrderDishes { Id = Guid.NewGuid(), OrderId = order.Id, DishesId = x.Id, DishesName = x.Name, DishesPrice = x.Price, OriginalPrice = x.Price, OrderDishesGroup = x.Id.ToString(), Specifications = "[]", DishesProcessing = "[]" }).ToList();
            await provider.GetService<OrderDishesRepository>().InsertRangeAsync(dishes);
            return (order, dishes);
        }

        /// <summary>
        /// Counts exact lines that record an open-box command for port LPT7.
        /// </summary>
        private static int CashBoxLines()
        {
            // Returns 0 while the log file does not exist yet, so the caller's count taken before
            // the call still compares correctly.
            return File.Exists(StandIns.PosClientLog) ? File.ReadAllLines(StandIns.PosClientLog).Count(x => x == "cashbox\tLPT7") : 0;
        }

        /// <summary>
        /// Builds a take-out request for a single dish.
        /// </summary>
        private static DepositDishesTakeOutDto TakeOut(Guid depositId, Guid group, Guid dishesId, decimal count)
        {
            // DishesName is always 红酒, whichever dish id is passed.
            return new DepositDishesTakeOutDto { Dishes = new List<DepositDishesTakeOutInfoDto> { new DepositDishesTakeOutInfoDto { DepositId = depositId, Group = group, DishesId = dishesId, DishesName = "红酒", Count = count } } };
        }

        /// <summary>
        /// Builds an enabled classify-1 template at width 80, named after the ticket type, with one
        /// attribute per given name and in that order.
        /// </summary>
        private static CustomPrintTemplateDto Template(TicketType type, params string[] attributes)
        {
            return new CustomPrintTemplateDto { Id = Guid.NewGuid(), Name = type.ToString(), TicketType = (int)type, Classify = 1, Status = true, Width = 80, Attributes = attributes.Select(x => new CustomPrintTemplateAttribute { name = x }).ToList() };
        }

        /// <summary>
        /// Saves one template built by Template through the single-item overload. That overload
        /// updates any template with the same Id, but templates already stored under other Ids stay
        /// in place.
        /// </summary>
        private static Task SaveTemplateAsync(ServiceProvider provider, TicketType type, params string[] attributes)
        {
            return provider.GetService<ICustomPrintTemplateService>().SaveOrUpdateAsync(Template(type, attributes));
        }

        /// <summary>
        /// Adds a receipt printer with a unique name through the service; with enable, both of its rules are switched on.
        /// </summary>
        private static async Task<PrintDeviceDto> AddPrinterAsync(ServiceProvider provider, bool enable, int version = 1)
        {
            // Adds a receipt printer at width 80 and height 100, named with a GUID so it is
            // unique.
            var devices = provider.GetService<IPrintDeviceService>();
            var name = "P" + Guid.NewGuid().ToString("N");
            Assert.True(await devices.AddAsync(new PrintDeviceDto { Name = name, DisplayName = name, DeviceType = PrintDeviceType.Receipt, Width = 80, Height = 100, Version = version }));
            // The device is read back by its unique name to get its generated Id and its default
            // purpose rules.
            var device = (await devices.GetListAsync()).Single(x => x.Name == name);
            // The filter does not look at each rule: either every rule is switched on or none is,
            // depending on enable.
            foreach (var rule in device.PurposeTactics.Where(x => enable))
            {
                await provider.GetService<IPrintDevicePurposeTacticsService>().SetStatusAsync(new PrintDevicePurposeStatusSettingDto { Id = rule.Id.Value, Status = true });
            }
            // The returned DTO was read before the rules were switched on, so the rule statuses it
            // carries are the ones from when the printer was added.
            return device;
        }

        /// <summary>
        /// Print jobs for this device that reached the POS client stand-in, waiting up to 5 s for count of them.
        /// </summary>
        private static async Task<List<ClientPrintModel<CustomPrintTemplateDto>>> PrintedAsync(string deviceName, int count)
        {
            // Log lines are filtered by device name. Each matching line is then deserialised as a
            // client print model holding a template message.
            return (await StandIns.PosLogAsync("print", x => x.Contains(deviceName), count)).Select(JsonConvert.DeserializeObject<ClientPrintModel<CustomPrintTemplateDto>>).ToList();
        }
    }
}
