/*
 * Turns an order's dish rows into filled receipt templates and queues one or more tickets for each
 * matching printer purpose. SendAsync asks the tactics service for purposes usable for the ticket
 * type and table, then sends kitchen purposes through SendBackPrintTaskAsync and
 * SendTemporaryDishesPrintAsync, and all others through SendForegroundPrintTaskAsync. Each path
 * loads a template for the ticket type and device type, filters the rows, merges or splits them
 * into lines, fills the template through MapCustomPrintTemplate and queues it with
 * SendPrintQueueTaskV1Async. The template object is filled in place and reused within a call, so
 * each ticket's values overwrite the previous ticket's before it is queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Enums;
using Entitys;
using Repository;
using Services.Dto;
using Services.Dto.CustomPrint;
using Services.Dto.CustomPrintTemplate;
using Services.Dto.Dishes;
using Services.Dto.Orders;
using Services.Dto.PaymentMethod;
using Services.Interfaces;
using SqlSugar;
namespace Services
{
    /// <summary>
    /// 自定义小票打印服务
    /// </summary>
    public class CustomPrintService : CustomPrintBaseService, ICustomPrintService
    {
        /// <summary>
        /// Source of the printer purposes whose device, size, dish filter and merge and split flags
        /// decide which tickets are produced.
        /// </summary>
        private readonly IPrintDevicePurposeTacticsService _printDevicePurposeTacticsService;
        private readonly OrderInfoRepository _orderRepository;
        private readonly OrderDishesRepository _orderDishesRepository;
        private readonly DiningTableRepository _diningTableRepository;
        private readonly OrderGroupCouponRepository _orderGroupCouponRepository;
        private readonly IDishesService _dishesService;
        private readonly ICustomPrintTemplateService _customPrintTemplateService;
        private readonly IPaymentMethodService _paymentMethodService;
        /// <summary>
        /// printTaskService is handed to the base class and not kept here; the other dependencies
        /// serve the lookups made while filling templates.
        /// </summary>
        public CustomPrintService(OrderInfoRepository orderRepository,
            OrderDishesRepository orderDishesRepository,
            DiningTableRepository diningTableRepository,
            OrderGroupCouponRepository orderGroupCouponRepository,
            IPrintDevicePurposeTacticsService printDevicePurposeTacticsService,
            IDishesService dishesService,
            ICustomPrintTemplateService customPrintTemplateService,
            IPaymentMethodService paymentMethodService,
            IPrintTaskService printTaskService) : base(printTaskService)
        {
            _orderRepository = orderRepository;
            _orderDishesRepository = orderDishesRepository;
            _diningTableRepository = diningTableRepository;
            _orderGroupCouponRepository = orderGroupCouponRepository;
            _printDevicePurposeTacticsService = printDevicePurposeTacticsService;
            _dishesService = dishesService;
            _customPrintTemplateService = customPrintTemplateService;
            _paymentMethodService = paymentMethodService;
        }

        /// <summary>
        /// 发送打印小票
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public async Task<bool> SendAsync<T>(CustomPrintSendDto dto, List<T> list)
        {
            //菜品信息
            List<OrderDishes> orderDishes = list as List<OrderDishes> ?? new List<OrderDishes>();
            //当前业务场景用作餐桌状态判断
            Guid? diningTableId = dto.Id != null && dto.Id == Common.YtSession<Guid>.TenantId ? default : dto.Id;
            //获取匹配打印机
            var purposeList = await GetUsablePurposeTacticsListAsync(dto.TicketType, diningTableId);
            // Purposes are handled one after another. diningTableId above is null when dto.Id is
            // null or equals the tenant id, so those sends are matched without a table.
            foreach (var item in purposeList)
            {
                // SetCopiesNumber sets the copies from the ticket type, and a result of -1 skips
                // this purpose entirely.
                item.SetCopiesNumber(dto.TicketType);
                if (item.CopiesNumber == -1) continue;
                if (item.PurposeType == PrintDevicePurposeType.Kitchen)
                {
                    // Kitchen purposes never print the order summary ticket. For other ticket
                    // types they get the regular ticket first and then the printer-bound dish
                    // tickets.
                    if (dto.TicketType != TicketType.OrderSummaryTicket)
                    {
                        //非临时菜品
                        List<OrderDishes> noTemporaryDish = dto.TicketType == TicketType.DishesDetailTicket
                            ? orderDishes?.Where(x => !x.IsTemporaryDishes).ToList()
                            : orderDishes;
                        // For dish detail tickets, rows flagged IsTemporaryDishes are left out of
                        // this ticket. Other ticket types pass every row. The next call always
                        // receives the full list.
                        await SendBackPrintTaskAsync(noTemporaryDish, dto, item);

                        //临时菜品
                        await SendTemporaryDishesPrintAsync(orderDishes, dto, item);
                    }
                }
                else
                {
                    // Every non-kitchen purpose gets a single merged ticket, whatever the ticket
                    // type.
                    await SendForegroundPrintTaskAsync(orderDishes, dto, item);
                }
            }

            // The result is true whenever no exception escapes. Skipped purposes and missing
            // templates do not change it.
            return true;
        }

        /// <summary>
        /// 发送临时菜品小票
        /// </summary>
        /// <param name="modelData"></param>
        /// <param name="dto"></param>
        /// <param name="purpose"></param>
        /// <returns></returns>
        public async Task SendTemporaryDishesPrintAsync(List<OrderDishes> modelData, CustomPrintSendDto dto, PrintDevicePurposeTacticsDto purpose)
        {
            // An empty dish list has no temporary dishes to print.
            if (!modelData.Any()) return;
            // The rows are taken to belong to one order, so the first row's OrderId is used for
            // the lookup.
            var orderId = modelData.First().OrderId;
            OrderInfo order = await _orderRepository.GetFirstAsync(x => x.Id == orderId);
            // One ticket per dish and printer, however many rows the dish has.
            foreach (var dishes in modelData.DistinctBy(x => (x.DishesId, x.PrintDeviceId)))
            {
                // Only rows bound to a printer through PrintDeviceId produce a ticket here.
                if (dishes.PrintDeviceId != null)
                {
                    // This return leaves the whole method, not just this row. Any ticket type
                    // other than dish detail therefore queues nothing from here.
                    if (dto.TicketType != TicketType.DishesDetailTicket)
                    {
                        return;
                    }
                    if (purpose != null)
                    {
                        // A row prints only on the purpose whose DeviceId equals the row's
                        // PrintDeviceId. SendAsync calls this once per purpose, so rows bound to
                        // other printers are handled on those purposes' calls.
                        if (purpose.DeviceId == dishes.PrintDeviceId)//小票文件
                        {
                            // These flags are set on the caller's purpose object, so they also
                            // hold for later rows in this loop and for anything that reads this
                            // purpose afterwards.
                            purpose.IsMerge = true;//小票文件支持菜品合计
                            purpose.IsSplit = false;
                            // Every row of the dish is sent, whatever its own PrintDeviceId. With
                            // IsMerge, rows collapse by OrderDishesGroup: for example, three rows
                            // of one dish in one group print as one line with Count 3.
                            var sameDishRows = modelData.Where(x => x.DishesId == dishes.DishesId).ToList();
                            await SendBackPrintTaskAsync(sameDishRows, dto, purpose);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 后台打印任务
        /// </summary>
        /// <param name="orderDishes"></param>
        /// <param name="dto"></param>
        /// <param name="purpose"></param>
        private async Task SendBackPrintTaskAsync(List<OrderDishes> orderDishes, CustomPrintSendDto dto, PrintDevicePurposeTacticsDto purpose)
        {
            //获取小票模板
            var printTemplate = await _customPrintTemplateService.GetTemplateDataAsync(dto.TicketType, purpose.DeviceType);
            // With no template for this ticket type and device type, nothing is printed for this
            // purpose.
            if (printTemplate == null) return;
            // purpose.Width must be integer text, or int.Parse throws. The width goes onto the
            // template that the rest of the method fills and queues.
            printTemplate.Width = int.Parse(purpose.Width);
            //获取订单详情
            OrderInfo order = await _orderRepository.GetFirstAsync(x => x.OrderNo == dto.OrderNo);

            //菜品信息
            var dishesInfoList = (await _dishesService.GetAllAsync()).Where(x => orderDishes.Select(d => d.DishesId).Contains(x.Id)).ToList();
            //订单菜品集合-用于模板打印集合
            List<OrderDishesDto> printTotalOrder = new List<OrderDishesDto>();
            // dishesList holds the printable lines after merging. printTotalOrder is cleared and
            // refilled from it for each ticket sent.
            List<OrderDishesDto> dishesList = new List<OrderDishesDto>();
            // printDishes starts as the caller's list and is replaced when filtered, not modified,
            // so the caller's list keeps all its rows.
            var printDishes = orderDishes;
            //筛选打印设备里的菜品
            if (!string.IsNullOrWhiteSpace(purpose.Dishes))
            {
                // purpose.Dishes is matched as text: a row passes when its DishesId string appears
                // anywhere in it. dishesInfoList was built before this filter, so it can still
                // hold dishes that are dropped here.
                printDishes = printDishes.Where(x => purpose.Dishes.Contains(x.DishesId.ToString())).ToList();
            }
            //菜品合计
            if (purpose.IsMerge)
            {
                // Rows that share an OrderDishesGroup become one line. For example, groups A, A,
                // A, B give two lines with Count 3 and 1. The first row of each group supplies the
                // other fields, and OrderDishesId is cleared because the line covers several rows.
                foreach (var item in printDishes.GroupBy(g => g.OrderDishesGroup).ToDictionary(group => group.Key, group => group.Count()))
                {
                    var dish = printDishes.FirstOrDefault(x => x.OrderDishesGroup == item.Key);
                    var model = MapperUtil.GetMapper().Map<OrderDishes, OrderDishesDto>(dish);
                    model.Count = item.Value;
                    model.OrderDishesId = null;
                    dishesList.Add(model);
                }
            }
            else
            {
                // Without merging, each row is its own line with Count 1, even when several rows
                // repeat the same dish.
                dishesList = MapperUtil.GetMapper().Map<List<OrderDishes>, List<OrderDishesDto>>(printDishes.ToList());
                foreach (var item in dishesList)
                {
                    item.Count = 1;
                }
            }
            //菜品分单
            if (purpose.IsSplit)
            {
                // Categories are loaded once for all of the order's catalogue dishes and then
                // looked up per ticket.
                var dishesClassifyAllList = await _dishesService.GetDishesClassifyByIdsAsync(dishesInfoList.Select(dis => dis.DishesClassifyId).ToList());
                if (purpose.IsClassSplit)
                {
                    // One ticket per category. Grouping is over catalogue dishes, so a category
                    // whose dishes were all filtered out builds a ticket with no dish lines, which
                    // SendPrintQueueTaskV1Async does not queue.
                    var dict = dishesInfoList.GroupBy(x => x.DishesClassifyId).ToDictionary(group => group.Key, group => group.ToList());
                    foreach (var item in dict)
                    {
                        // Lines are picked by whether their DishesId belongs to this category, so
                        // each line lands on the ticket for its dish's category.
                        var orderDish = dishesList.Where(od => item.Value.Select(x => x.Id).Contains(od.DishesId));
                        // The same template instance is filled and queued for every category.
                        // Attribute values and dishes from the previous ticket are overwritten
                        // before this one is queued.
                        printTotalOrder.Clear();
                        printTotalOrder.AddRange(orderDish.ToList());
                        var dishesClassify = dishesClassifyAllList.FirstOrDefault(cl => cl.Id == item.Key);
                        // The split ticket name and category name are set only for dish detail
                        // tickets whose category was found.
                        if (dishesClassify != null && dto.TicketType == TicketType.DishesDetailTicket)
                        {
                            //设置分厨打印小票特有属性
                            SetSplitPrintTicketSpecialAttributes(printTemplate, dishesClassifyName: dishesClassify.Name);
                        }
                        //模板数据赋值
                        CustomPrintTemplateDto task = await MapCustomPrintTemplate(dto, printTemplate, order, printTotalOrder);
                        await SendPrintQueueTaskV1Async(purpose, task);
                    }

                }
                else
                {
                    // One ticket per line. A merged line carries its full count, and an unmerged
                    // row prints alone with Count 1.
                    foreach (var item in dishesList)
                    {
                        printTotalOrder.Clear();
                        printTotalOrder.Add(item);
                        var dishesInfo = dishesInfoList.FirstOrDefault(x => x.Id == item.DishesId);
                        //获取菜品分类
                        var dishesClassify = dishesClassifyAllList.FirstOrDefault(cl => cl.Id == dishesInfo.DishesClassifyId);
                        // Category attributes are updated per line on the shared template, just as
                        // in the per-category branch.
                        if (dishesClassify != null && dto.TicketType == TicketType.DishesDetailTicket)
                        {
                            //设置分厨打印小票特有属性
                            SetSplitPrintTicketSpecialAttributes(printTemplate, dishesClassifyName: dishesClassify.Name);
                        }
                        //模板数据赋值
                        CustomPrintTemplateDto task = await MapCustomPrintTemplate(dto, printTemplate, order, printTotalOrder);
                        await SendPrintQueueTaskV1Async(purpose, task);
                    }
                }
            }
            else
            {
                // Without splitting, all lines share one ticket.
                printTotalOrder.Clear();
                printTotalOrder.AddRange(dishesList);
                // For dish detail tickets the category-name attribute is dropped from this
                // template, since a combined ticket has no single category.
                if (dto.TicketType == TicketType.DishesDetailTicket)
                {
                    //移除分厨打印小票特有属性
                    RemoveSplitPrintTicketSpecialAttributes(printTemplate);
                }
                //模板数据赋值
                CustomPrintTemplateDto task = await MapCustomPrintTemplate(dto, printTemplate, order, printTotalOrder);
                await SendPrintQueueTaskV1Async(purpose, task);
            }
        }
        /// <summary>
        /// 前台打印任务
        /// </summary>
        /// <param name="orderDishes"></param>
        /// <param name="dto"></param>
        /// <param name="purpose"></param>
        /// <returns></returns>
        private async Task SendForegroundPrintTaskAsync(List<OrderDishes> orderDishes, CustomPrintSendDto dto, PrintDevicePurposeTacticsDto purpose)
        {
            //获取小票模板
            var printTemplate = await _customPrintTemplateService.GetTemplateDataAsync(dto.TicketType, purpose.DeviceType);
            if (printTemplate == null) return;
            // Foreground tickets take both Width and Height from the purpose, and both must parse
            // as integers.
            printTemplate.Width = int.Parse(purpose.Width);
            printTemplate.Height = int.Parse(purpose.Height);
            //获取订单详情
            OrderInfo order = await _orderRepository.GetFirstAsync(x => x.OrderNo == dto.OrderNo);
            //菜品信息
            var dishesList = await _dishesService.GetAllAsync();
            dishesList = dishesList.Where(x => orderDishes.Select(d => d.DishesId).Contains(x.Id)).ToList();
            //订单菜品集合-用于模板打印集合
            List<OrderDishesDto> printTotalOrder = new List<OrderDishesDto>();
            List<OrderDishesDto> dishesLists = new List<OrderDishesDto>();
            var printDishes = orderDishes;
            //筛选打印设备里的菜品
            if (!string.IsNullOrWhiteSpace(purpose.Dishes))
            {
                // Same text-containment filter on purpose.Dishes as the kitchen path.
                printDishes = printDishes.Where(x => purpose.Dishes.Contains(x.DishesId.ToString())).ToList();
            }
            //菜品合计
            foreach (var item in printDishes.GroupBy(g => g.OrderDishesGroup).ToDictionary(group => group.Key, group => group.Count()))
            {
                // This path always merges by OrderDishesGroup, whatever purpose.IsMerge says, and
                // never splits. For example, groups A, A, B print as two lines with Count 2 and 1.
                var dish = printDishes.FirstOrDefault(x => x.OrderDishesGroup == item.Key);
                var model = MapperUtil.GetMapper().Map<OrderDishes, OrderDishesDto>(dish);
                model.Count = item.Value;
                model.OrderDishesId = null;
                dishesLists.Add(model);
            }
            printTotalOrder.Clear();
            printTotalOrder.AddRange(dishesLists);
            //模板数据赋值
            CustomPrintTemplateDto printQueueTaskDto = await MapCustomPrintTemplate(dto, printTemplate, order, printTotalOrder);
            // One ticket per purpose. Split-specific attributes are neither set nor removed on
            // this path.
            await SendPrintQueueTaskV1Async(purpose, printQueueTaskDto);
        }
        /// <summary>
        /// 获取可用打印策略集合
        /// </summary>
        /// <param name="ticketType"></param>
        /// <param name="diningTableId"></param>
        /// <returns></returns>
        private async Task<List<PrintDevicePurposeTacticsDto>> GetUsablePurposeTacticsListAsync(TicketType ticketType, Guid? diningTableId)
        {
            // The ticket type and the optional table id are the only matching criteria passed. A
            // null table id is passed through unchanged.
            return await _printDevicePurposeTacticsService.GetUsablePurposeTacticsListV1Async(new PrintDevicePurposeTacticsMatchingDto
            {
                TicketType = ticketType,
                TableId = diningTableId
            });
        }
        /// <summary>
        /// 模板信息组装
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="templateDto"></param>
        /// <param name="orderInfo"></param>
        /// <returns></returns>
        private async Task<CustomPrintTemplateDto> MapCustomPrintTemplate(CustomPrintSendDto dto, CustomPrintTemplateDto templateDto, OrderInfo orderInfo, List<OrderDishesDto> orderDishes)
        {
            //订单属性
            foreach (var item in templateDto.Attributes)
            {
                // Attributes are filled one at a time, each awaiting its own lookups, so a
                // template with several table or payment attributes makes one query per attribute.
                await SetAttributeValue(dto, item, orderInfo, orderDishes);
            }
            // Sorting comes after filling, and the sorted list replaces Attributes. OrderBy keeps
            // the template's order for equal sort values.
            templateDto.Attributes = templateDto.Attributes.OrderBy(x => x.sort).ToList();
            // Dishes are rebuilt from this ticket's lines each time, replacing the previous
            // ticket's lines on the shared template.
            templateDto.Dishes = MapDishesAttributeValue(orderDishes);
            // The returned object is the template that was passed in, not a copy.
            return templateDto;
        }

        /// <summary>
        /// 属性赋值
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="item"></param>
        /// <param name="orderInfo"></param>
        /// <param name="orderDishes"></param>
        /// <returns></returns>
        private async Task SetAttributeValue(CustomPrintSendDto dto, CustomPrintTemplateAttribute item, OrderInfo orderInfo, List<OrderDishesDto> orderDishes)
        {
            // The switch matches on the attribute's name key. Names not listed keep whatever value
            // the template already has.
            switch (item.name)
            {
                case "shmc"://商户名称
                    item.value = Common.YtSession<string>.TenantName;
                    break;
                case "zh"://桌号
                    // CustomPlaceAnOrder orders print a blank table. For every other order, dto.Id
                    // must hold a value, because .Value throws on null.
                    if (orderInfo.OrderType == OrderType.CustomPlaceAnOrder) { item.value = ""; break; }
                    var diningTable = await _diningTableRepository.GetInfoAsync(dto.Id.Value);
                    item.value = diningTable.Name;
                    break;
                case "lsh"://流水号
                    // Foreground orders print no serial. Other orders use CustomNo when it has
                    // text, and SerialNumber otherwise.
                    if (orderInfo.OrderType == OrderType.Foreground) { item.value = ""; break; }
                    item.value = string.IsNullOrWhiteSpace(orderInfo.CustomNo) ? orderInfo.SerialNumber : orderInfo.CustomNo;
                    break;
                case "rs"://人数
                    if (orderInfo.OrderType == OrderType.CustomPlaceAnOrder) { item.value = ""; break; }
                    item.value = orderInfo.ActualNumberDiners.ToString();
                    break;
                case "lx"://类型
                    // Only Foreground maps to 堂食; every other order type prints 快餐.
                    item.value = orderInfo.OrderType == OrderType.Foreground ? "堂食" : "快餐";
                    break;
                case "jzsj"://结账时间
                    // PaidDate is null while the order is unpaid, which leaves the value null.
                    item.value = orderInfo.PaidDate?.ToString("yyyy-MM-dd HH:mm");
                    break;
                case "syy"://收银员
                    item.value = orderInfo.CashierEmployeeName;
                    break;
                case "hyxm"://会员
                    item.value = orderInfo.MemberName;
                    break;
                case "ddh"://订单号
                    item.value = orderInfo.OrderNo;
                    break;
                case "ktbz"://客台备注
                    item.value = orderInfo.Remark;
                    break;
                case "ddly":
                    // Physics prints POS, MiniProgram prints 扫码, and every other source prints
                    // 助手点餐.
                    item.value = orderInfo.Source == OrderSourceType.Physics ? "POS" : orderInfo.Source == OrderSourceType.MiniProgram ? "扫码" : "助手点餐";//订单来源
                    break;

                case "yfje"://应付金额
                    item.value = orderDishes.Where(x => !x.IsReturn).Sum(x => x.CalculatedPrice * x.Count).ToString();
                    break;
                case "xjyh"://现金优惠
                    // A discount of zero or less prints blank.
                    if (orderInfo.DiscountAmount <= 0) { item.value = ""; break; }
                    item.value = orderInfo.DiscountAmount.ToString();
                    break;
                case "sfje"://实付金额
                    // The paid amount comes from the field that matches the order's PayMethod. Any
                    // method other than Polymerization, Cash or Member reads CustomPaidAmount.
                    if (orderInfo.PayMethod == (int)PayMethodType.Polymerization)
                    {
                        item.value = orderInfo.JuhePaidAmount.ToString();
                    }
                    else if (orderInfo.PayMethod == (int)PayMethodType.Cash)
                    {
                        item.value = orderInfo.CashPaidAmount.ToString();
                    }
                    else if (orderInfo.PayMethod == (int)PayMethodType.Member)
                    {
                        item.value = orderInfo.MemberPaidAmount.ToString();
                    }
                    else
                    {
                        item.value = orderInfo.CustomPaidAmount.ToString();
                    }
                    break;
                case "zfhj"://支付合计
                    // Same mapping as sfje, so both attributes print the same amount.
                    if (orderInfo.PayMethod == (int)PayMethodType.Polymerization)
                    {
                        item.value = orderInfo.JuhePaidAmount.ToString();
                    }
                    else if (orderInfo.PayMethod == (int)PayMethodType.Cash)
                    {
                        item.value = orderInfo.CashPaidAmount.ToString();
                    }
                    else if (orderInfo.PayMethod == (int)PayMethodType.Member)
                    {
                        item.value = orderInfo.MemberPaidAmount.ToString();
                    }
                    else
                    {
                        item.value = orderInfo.CustomPaidAmount.ToString();
                    }
                    break;
                case "zffs"://支付方式
                    // The payment method list is fetched for each zffs attribute. A PayMethod with
                    // no matching Type leaves the value null.
                    var paymentMethods = await _paymentMethodService.GetListAsync(false);
                    item.value = paymentMethods.FirstOrDefault(x => x.Type == orderInfo.PayMethod)?.Name;
                    break;
                case "xdsj"://下单时间
                    item.value = orderInfo.CreationTime.ToString("yyyy-MM-dd HH:mm");
                    break;
                case "dysj"://打印时间
                    // Uses the local time at the moment this attribute is filled.
                    item.value = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                    break;
                case "yzh"://原桌号
                    if (orderInfo.OrderType == OrderType.CustomPlaceAnOrder) { item.value = ""; break; }
                    // dto.OldId must hold a value for every order type except CustomPlaceAnOrder.
                    var oldDiningTable = await _diningTableRepository.GetInfoAsync(dto.OldId.Value);
                    item.value = oldDiningTable.Name;
                    break;
                case "dyhx":
                    var groupCoupons = await _orderGroupCouponRepository.GetListAsync(x => x.OrderNo == orderInfo.OrderNo);
                    // Sums DishesPrice over the order's group coupons, found by OrderNo. With no
                    // coupons the sum is 0, and 0 is printed.
                    item.value = groupCoupons.Sum(x => x.DishesPrice).ToString();
                    break;
            }
        }
        /// <summary>
        /// 菜品数据赋值
        /// </summary>
        /// <param name="orderDishes"></param>
        /// <returns></returns>
        private List<CustomPrintDishesItemDto> MapDishesAttributeValue(List<OrderDishesDto> orderDishes)
        {
            List<CustomPrintDishesItemDto> customPrints = new List<CustomPrintDishesItemDto>();
            foreach (var dishes in orderDishes)
            {
                // These defaults are written onto the line DTOs themselves, not only onto the
                // output. The name prefix below would therefore be added again if the same DTO
                // passed through twice.
                if (string.IsNullOrWhiteSpace(dishes.DishesSpecificationName)) { dishes.DishesSpecificationName = "标准"; }
                if (!string.IsNullOrWhiteSpace(dishes.GroupCouponVerifyId))
                {
                    // Lines with a GroupCouponVerifyId get the fixed prefix shown in front of the
                    // dish name.
                    dishes.DishesName = "[抖音]" + dishes.DishesName;
                }
                // sl is Count for regular dishes and Weight, or 1 when it is missing, for weighed
                // dishes. xj is 0 for returned lines and otherwise Count times CalculatePrice(),
                // so weight does not enter it. sftczc is true when PackageId is set, non-empty and
                // different from the dish's own id.
                customPrints.Add(new CustomPrintDishesItemDto()
                {
                    cpm = dishes.DishesName,
                    dj = dishes.DishesPrice,
                    sl = !dishes.IsWeigh ? dishes.Count : (dishes.Weight ?? 1),
                    xj = dishes.IsReturn ? 0 : dishes.Count * dishes.CalculatePrice(),
                    gg = dishes.DishesSpecificationName,
                    zf = dishes.DishesPracticeName,
                    jl = dishes.DishesProcessingName,
                    dpbz = dishes.Remark,
                    sfdb = dishes.IsPackage,
                    sftc = dishes.IsReturn,
                    sftczc = dishes.PackageId != null && dishes.PackageId != Guid.Empty && dishes.PackageId != dishes.DishesId,
                    dw = dishes.DishesUnit ?? "份",
                });
            }
            return customPrints;
        }

        /// <summary>
        /// 设置分厨打印小票特有属性
        /// </summary>
        /// <param name="templateDto"></param>
        /// <param name="dishesClassifyName">菜品分类名称</param>
        private void SetSplitPrintTicketSpecialAttributes(CustomPrintTemplateDto templateDto, string dishesClassifyName = "")
        {
            // Without a pjmc attribute nothing changes, not even the category name.
            if (!templateDto.Attributes.Any(x => x.name == "pjmc")) return;
            var classifyNameAttribute = templateDto.Attributes.FirstOrDefault(x => x.name == "dyflmc");
            var ticketNameAttribute = templateDto.Attributes.FirstOrDefault(x => x.name == "pjmc");
            // The ticket name is written onto the shared template and stays there for later
            // tickets built from it.
            ticketNameAttribute.value = "厨打分单";
            // A blank category name, or a template with no dyflmc attribute, leaves the category
            // attribute as it was.
            if (classifyNameAttribute != null && !string.IsNullOrWhiteSpace(dishesClassifyName))
            {
                var dishesClassifyNameValue = "";
                if (!string.IsNullOrWhiteSpace(dishesClassifyName))
                {
                    dishesClassifyNameValue = dishesClassifyName ?? "";
                }
                classifyNameAttribute.value = dishesClassifyNameValue;
            }
        }
        /// <summary>
        /// 移除分厨打印小票特有属性
        /// </summary>
        /// <param name="templateDto"></param>
        private void RemoveSplitPrintTicketSpecialAttributes(CustomPrintTemplateDto templateDto)
        {
            // Removal changes the template's own list, so later split calls on the same object
            // find no dyflmc and set no category name.
            if (templateDto.Attributes.Any(x => x.name == "dyflmc"))
            {
                templateDto.Attributes.RemoveAll(x => x.name == "dyflmc");
            }
        }
    }
}
