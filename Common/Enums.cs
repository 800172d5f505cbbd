using System.ComponentModel;

namespace Common.Enums
{
    /// <summary>
    /// 订单状态（0 不是状态：查询时表示全部）
    /// </summary>
    public enum OrderStatus
    {
        /// <summary>已下单，未结账</summary>
        Ordering = 1,
        /// <summary>部分结账</summary>
        Partial = 2,
        /// <summary>已消单</summary>
        Cancelled = 3,
        /// <summary>已结账</summary>
        Paid = 4,
        /// <summary>已退单</summary>
        Returned = 5
    }

    /// <summary>
    /// 订单类型
    /// </summary>
    public enum OrderType
    {
        /// <summary>桌台（堂食）</summary>
        Foreground = 1,
        /// <summary>快餐（自助下单，叫号）</summary>
        CustomPlaceAnOrder = 2,
        /// <summary>打包外带</summary>
        PackUp = 3
    }

    /// <summary>
    /// 桌台状态
    /// </summary>
    public enum DiningTableStatus
    {
        /// <summary>空闲</summary>
        TableIdle = 1,
        /// <summary>占用（已开台）</summary>
        TableOccupancy = 2,
        /// <summary>已点菜</summary>
        TableFrozen = 3,
        /// <summary>结账中</summary>
        Settlement = 4
    }

    /// <summary>
    /// 小票类型（编号与打印机默认配置 Tickets 对应）
    /// </summary>
    public enum TicketType
    {
        [Description("结账单")]
        SettlementTicket = 1,
        [Description("预结单")]
        PreSettlementTicket = 2,
        [Description("点菜单")]
        TemporaryPlacementTicket = 3,
        [Description("服务员单")]
        Fuwuyuan = 4,
        [Description("寄存单")]
        Deposit = 5,
        [Description("转台单")]
        Transfer = 6,
        [Description("取出单")]
        DepositTakeOut = 7,
        [Description("改单")]
        ToChange = 8,
        [Description("厨房分单")]
        DishesDetailTicket = 9,
        [Description("厨房总单")]
        OrderSummaryTicket = 10,
        [Description("退菜单")]
        Withdraw = 11,
        [Description("催菜单")]
        Urge = 12
    }

    /// <summary>
    /// 外设类型
    /// </summary>
    public enum PeripheralType
    {
        /// <summary>不限</summary>
        Empty = 0,
        /// <summary>钱箱</summary>
        CashBoxDriver = 1
    }

    /// <summary>
    /// 订单操作类型
    /// </summary>
    public enum OrderOperationType
    {
        /// <summary>开台</summary>
        Start = 1
    }

    /// <summary>
    /// 寄存菜品操作类型
    /// </summary>
    public enum DepositOperationType
    {
        /// <summary>寄存</summary>
        InProgress = 1,
        /// <summary>取出</summary>
        Complete = 2
    }

    /// <summary>
    /// 寄存状态（0 表示全部）
    /// </summary>
    public enum DepositStatus
    {
        InProgress = 1,
        Take = 2,
        Overdue = 3
    }

    /// <summary>
    /// 寄存查询日期类型
    /// </summary>
    public enum DepositDateType
    {
        DepositDate = 1,
        TakeOutDate = 2
    }

    /// <summary>
    /// 调用设备类型（0 为 POS）
    /// </summary>
    public static class DeviceType
    {
        public const int Client = 1;
    }

    /// <summary>
    /// 打印用途：前台（桌台单）与后厨（菜品单）
    /// </summary>
    public enum PrintDevicePurposeType
    {
        TableOrder = 1,
        Kitchen = 2
    }

    /// <summary>
    /// 打印机类型
    /// </summary>
    public enum PrintDeviceType
    {
        /// <summary>小票</summary>
        Receipt = 1,
        /// <summary>标签</summary>
        LabelPrinting = 2
    }

    /// <summary>
    /// 打印机状态
    /// </summary>
    public enum PrintDeviceStatus
    {
        Enable = 1,
        UnEnable = 2
    }

    /// <summary>
    /// 聚合支付方式
    /// </summary>
    public enum PayMethod
    {
        Alipay = 1,
        WeChat = 2,
        UnionPay = 3,
        Longzhu = 4
    }

    /// <summary>
    /// 订单支付方式（100 及以上为自定义）
    /// </summary>
    public enum PayMethodType
    {
        /// <summary>聚合支付</summary>
        Polymerization = 1,
        /// <summary>现金</summary>
        Cash = 2,
        /// <summary>会员</summary>
        Member = 3
    }

    /// <summary>
    /// 订单来源（0 表示全部）
    /// </summary>
    public enum OrderSourceType
    {
        /// <summary>POS 点餐</summary>
        Physics = 1,
        /// <summary>扫码点餐</summary>
        MiniProgram = 2
    }

    /// <summary>
    /// 订单查询关键字类型
    /// </summary>
    public enum OrderKeywordType
    {
        OrderNo = 1,
        Remark = 2,
        Serial = 3,
        DiningTable = 4
    }

    /// <summary>
    /// 订单查询日期类型
    /// </summary>
    public enum OrderDateType
    {
        None = 0,
        CreateTime = 1,
        SettleTime = 2
    }

    /// <summary>
    /// 团购券平台
    /// </summary>
    public enum ExternalPlatformType
    {
        PriteDor = 0,
        小程序 = 1
    }

    /// <summary>
    /// 打印模板元素类型
    /// </summary>
    public static class BoxType
    {
        /// <summary>分割线</summary>
        public const int line = 4;
        /// <summary>二列文本</summary>
        public const int right = 5;
    }
}
