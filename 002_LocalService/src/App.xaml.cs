/*
 * Starts a WPF local service with a taskbar icon. The constructor reads a tenant id from an auth
 * file, creates or updates the SQLite schema, and then builds a dependency-injection container of
 * repositories, services, gRPC implementations and API clients. The built provider is handed to an
 * OWIN self-hosted HTTP server and is also used to resolve the MQTT client, whose incoming
 * messages are forwarded to an event proxy. When the OWIN side raises its info event, the MQTT
 * handler is rebound and subscribed to a tenant topic. Three Quartz jobs then sync orders, table
 * status and working records on fixed intervals.
 */
using AutoMapper;
using Common;
using Common.ServiceApi;
using Grpc.Core;
using Hardcodet.Wpf.TaskbarNotification;
using LocalService.EventBus.EventProxy;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using OWINServer;
using Quartz;
using Quartz.Impl;
using Repository;
using Repositorys;
using SqlSugar;
using Services;
using Services.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace LocalService
{
    public partial class App : Application
    {
        private readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Kept so that its infoEvent can be handled by StartSubMessage.
        /// </summary>
        private OWINTriggerEvent _triggerEvent;
        private ConnectionConfig _connectionConfig;
        public IServiceProvider ServiceProvider { get; set; }
        Hardcodet.Wpf.TaskbarNotification.TaskbarIcon _taskbar;
        /// <summary>
        /// Null unless the auth file exists and holds non-blank text; it is passed to the MQTT
        /// client when the client starts.
        /// </summary>
        private Guid? TenantId { get; set; }
        public static Dictionary<string, int> InventoryDictionary = new Dictionary<string, int>();
        public App()
        {
            _logger.Error("启动应用");

            // Init and InitDb must run before the container is built, because InitDb fills
            // _connectionConfig, which is registered as a singleton below. Any exception thrown
            // here, such as from a malformed auth file, aborts construction of the application.
            Init();
            InitDb();
            //依赖注入
            ServiceCollection services = new ServiceCollection();
            services.AddScoped<DiningTableRepository>();
            services.AddScoped<OrderDishesRepository>();
            services.AddScoped<OrderInfoRepository>();
            services.AddScoped<DiningTableAreaRepository>();
            services.AddScoped<DishesRepository>();
            services.AddScoped<DishesClassifyRepository>();
            services.AddScoped<OrderOperationRepository>();
            services.AddScoped<PrintDevicePurposeTacticsRepository>();
            services.AddScoped<CustomDictRepository>();
            services.AddScoped<SystemSettingRepository>();
            services.AddScoped<WorkingRecordRepository>();
            services.AddScoped<AccountRepository>();
            services.AddScoped<CustomPrintTemplateRepository>();
            services.AddScoped<DepositRepository>();
            services.AddScoped<DepositDishesRepository>();
            services.AddScoped<DishesUnitRepository>();
            services.AddScoped<MemberRepository>();
            services.AddScoped<MemberBillRepository>();
            services.AddScoped<OrderGroupCouponRepository>();
            services.AddScoped<OrderStashRepository>();
            services.AddScoped<PaymentMethodRepository>();
            services.AddScoped<PeripheralRepository>();
            services.AddScoped<PrintDeviceRepository>();
            services.AddScoped<PrintTaskRepository>();
            services.AddScoped<ReserveRepository>();
            services.AddScoped<SecondScreenSettingRepository>();

            // gRPC service implementations, registered so they can be resolved from the provider
            // like the repositories.
            services.AddScoped<MainWindow.GrpcImpl>();
            services.AddScoped<MainWindow.DiningTableGrpcImpl>();

            services.AddSingleton(_connectionConfig);
            // The container builds this client from the registered ConnectionConfig, so every
            // service that takes ISqlSugarClient shares one instance.
            services.AddSingleton<ISqlSugarClient, SqlSugarClient>();
            services.AddSingleton<IAccountService, AccountService>();
            services.AddSingleton<IOrderService, OrderService>();
            services.AddSingleton<IDiningTableService, DiningTableService>();
            services.AddSingleton<IDishesService, DishesService>();
            services.AddSingleton<IOrderOperationService, OrderOperationService>();
            services.AddSingleton<IPrintDevicePurposeTacticsService, PrintDevicePurposeTacticsService>();
            services.AddSingleton<ICustomDictService, CustomDictService>();
            services.AddSingleton<ISystemSettingService, SystemSettingService>();
            services.AddSingleton<ICustomPrintDepositService, CustomPrintDepositService>();
            services.AddSingleton<ICustomPrintService, CustomPrintService>();
            services.AddSingleton<ICustomPrintTemplateService, CustomPrintTemplateService>();
            services.AddSingleton<ICustomPrintTestTicketService, CustomPrintTestTicketService>();
            services.AddSingleton<IDepositService, DepositService>();
            services.AddSingleton<IDishesSaleQuantityService, DishesSaleQuantityService>();
            services.AddSingleton<IDishesUnitService, DishesUnitService>();
            services.AddSingleton<IMemberBillService, MemberBillCoreService>();
            services.AddSingleton<IMemberService, MemberCoreService>();
            services.AddSingleton<IOrderCallService, OrderCallService>();
            services.AddSingleton<IOrderManageService, OrderManageService>();
            services.AddSingleton<IOrderStashService, OrderStashService>();
            services.AddSingleton<IPaymentMethodService, PaymentMethodService>();
            services.AddSingleton<IPaymentService, PaymentService>();
            services.AddSingleton<IPeripheralService, PeripheralService>();
            services.AddSingleton<IPrintDeviceService, PrintDeviceService>();
            services.AddSingleton<IPrintTaskService, PrintTaskService>();
            services.AddSingleton<IReserveService, ReserveService>();
            services.AddSingleton<ISecondScreenSettingService, SecondScreenSettingService>();
            services.AddSingleton<ITuanGouService, TuanGouService>();
            services.AddSingleton<IWorkingRecordService, WorkingRecordService>();
            services.AddSingleton<MQTT>();
            // Transient registrations: each resolution creates a new API client.
            services.AddTransient<MemberServiceApi>();
            services.AddTransient<ActivationApi>();
            services.AddTransient<PaymentApi>();
            services.AddTransient<TuanGouServiceApi>();
            ServiceProvider = services.BuildServiceProvider();

            // Runs before the OWIN server starts, so the mapping configuration exists before any
            // HTTP request is served.
            ConfigMap();

            // The * host matches every host name on port 33721.
            string uriStr = "http://*:33721";

            OWINStart.ServiceProvider = ServiceProvider;
            _triggerEvent = OWINStart.Start(uriStr);
           
            // Each time infoEvent is raised, StartSubMessage runs again and resubscribes to the
            // tenant topic.
            _triggerEvent.infoEvent += StartSubMessage;

            _logger.Log(LogLevel.Info, "启动应用1");
            // Current resolves to this instance because WPF sets Application.Current in the base
            // constructor, so the provider built above is the one used.
            MQTT mqtt = Current.ServiceProvider.GetService<MQTT>();
            // StartSubMessage removes the handler before attaching it again, so each message is
            // dispatched once.
            mqtt.Subscribe += ReceiveMqttMessage;//绑定订阅MQTT
            // TenantId may still be null here when no auth file was read.
            mqtt.ClientStart(Config.MqttUser, Config.MqttPassword, TenantId);
            //启用本地任务
            StartSchedulerTask();
        }

        /// <summary>
        /// 本地定时任务调度
        /// </summary>
        private void StartSchedulerTask()
        {

            // Each builder returns its job and hands back the matching trigger through the out
            // parameter.
            IJobDetail job = OrderSyncJobBuilder(out ITrigger trigger);

            IJobDetail diningTableStatusSyncJob = DiningTableStatusSyncJobBuilder(out ITrigger diningTableStatusSyncTrigger);

            IJobDetail workingRecordSyncJob = WorkingRecordSyncJobBuilder(out ITrigger workingRecordSyncTrigger);

            // Result blocks the constructor until the scheduler has been created.
            IScheduler scheduler = new StdSchedulerFactory().GetScheduler().Result;
            // Start and ScheduleJob return tasks that are not awaited. Jobs added after Start
            // begin firing as soon as they are scheduled.
            scheduler.Start();

            // Job keys must be unique within the group; scheduling a key that already exists
            // faults the returned task.
            scheduler.ScheduleJob(job, trigger);
            scheduler.ScheduleJob(diningTableStatusSyncJob, diningTableStatusSyncTrigger);
            scheduler.ScheduleJob(workingRecordSyncJob, workingRecordSyncTrigger);
            
        }

        /// <summary>
        /// The trigger has no start time, so order sync fires at once and then every 30 seconds,
        /// with no end count.
        /// </summary>
        static IJobDetail OrderSyncJobBuilder(out ITrigger trigger)
        {
            IJobDetail job = JobBuilder.Create<LocalService.Job.OrderSyncOrder>()
                .WithIdentity("OrderSyncOrder", "Test")
                .Build();
            trigger = TriggerBuilder.Create()
                .WithIdentity("TestJobTrigger", "Test")
                .WithSimpleSchedule(x => x
                .WithIntervalInSeconds(30).RepeatForever())
                .Build();
            return job;
        }

        /// <summary>
        /// Table status sync fires at once and then every 60 seconds.
        /// </summary>
        static IJobDetail DiningTableStatusSyncJobBuilder(out ITrigger trigger)
        {
            IJobDetail job = JobBuilder.Create<LocalService.Job.DiningTableStatusSync>()
                .WithIdentity("DiningTableStatusSync", "Test")
                .Build();
            trigger = TriggerBuilder.Create()
                .WithIdentity("DiningTableStatusJobTrigger", "Test")
                .WithSimpleSchedule(x => x
                .WithIntervalInSeconds(60).RepeatForever())
                .Build();
            return job;
        }

        /// <summary>
        /// Working record sync fires at once and then every 300 seconds, that is, every five
        /// minutes.
        /// </summary>
        static IJobDetail WorkingRecordSyncJobBuilder(out ITrigger trigger)
        {
            IJobDetail job = JobBuilder.Create<LocalService.Job.WorkingRecordSync>()
                .WithIdentity("WorkingRecordSync", "Test")
                .Build();
            trigger = TriggerBuilder.Create()
                .WithIdentity("WorkingRecordJobTrigger", "Test")
                .WithSimpleSchedule(x => x
                .WithIntervalInSeconds(300).RepeatForever())
                .Build();
            return job;
        }


        /// <summary>
        /// Handler for the OWIN infoEvent. However often that event fires, removing before adding
        /// leaves at most one ReceiveMqttMessage binding.
        /// </summary>
        private void StartSubMessage(object sender, EventArgs e)
        {
            MQTT mqtt = Current.ServiceProvider.GetService<MQTT>();
            mqtt.Subscribe -= ReceiveMqttMessage;
            mqtt.Subscribe += ReceiveMqttMessage;//绑定订阅MQTT
            // The topic is "lsp" followed by the session tenant id, so tenant id G gives lspG. It
            // reads YtSession, not the TenantId property taken from the auth file.
            mqtt.ClientSubscribeTopic($"lsp{YtSession<System.Guid>.TenantId}");
        }

        /// <summary>
        /// 接收mqtt推送的数据
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="e">数据</param>
        public static async void ReceiveMqttMessage(object sender, TestEventArgs e)
        {
            // e.Type is cast to EventsDefinition, so its numeric value must match an enum member
            // for the intended handler. Because this is an async void handler, exceptions thrown
            // by SetEvent are not returned to the MQTT caller.
            await ProxyLazy.Value.SetEvent<string>((EventBus.EventsDefinition)e.Type, e.Message);
        }

        public void Init()
        {
            // Startup is refused once the clock passes a fixed cutoff. The message box is shown
            // first, and then the exception stops the constructor.
            if (DateTime.Now >= new DateTime(2024, 12, 01))
            {
                MessageBox.Show("系统过期,请联系开发者索要最新版本！");
                throw new Exception("系统过期,请联系开发者索要最新版本！");
            }
            // The auth file is optional; when it is missing or blank, TenantId stays null.
            if (File.Exists(Config.AuthPath))
            {
                var str = File.ReadAllText(Config.AuthPath);
                if (!string.IsNullOrWhiteSpace(str))
                {
                    // The text is split on dots, and the third segment must be a GUID: for
                    // "a.b.G", arr[2] is G. Fewer than three segments throws
                    // IndexOutOfRangeException, and a non-GUID third segment throws
                    // FormatException.
                    var arr = str.Split('.');
                    TenantId = Guid.Parse(arr[2]);
                }
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // FindResource throws if no resource keyed Taskbar exists. The icon is held in a field
            // for the life of the application.
            _taskbar = (TaskbarIcon)FindResource("Taskbar");
        }
        /// <summary>
        /// 实体映射
        /// </summary>
        public void ConfigMap()
        {
            // Replaces the static configuration each time it is called, so any profiles registered
            // earlier are discarded.
            MapperUtil.MappingConfiguration = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<MapProfile>();
            });
        }

        /// <summary>
        /// Hides Application.Current; it yields null when the running application is not an App.
        /// </summary>
        public static new App Current
        {
            get { return (Application.Current as App); }
        }

        public void InitDb()
        {
            // LoadFrom with a relative name resolves against the current directory. Only types
            // whose namespace is exactly Entitys are taken, so nested namespaces are skipped.
            var types = Assembly.LoadFrom("Entitys.dll").GetTypes().Where(c => c.Namespace == "Entitys");

            // While this is false, the else branch runs: tables are created or updated without
            // backing them up first.
            bool enableInitDb = false;
            ConnectionConfig connectionConfig = new ConnectionConfig()
            {
                DbType = DbType.Sqlite,
                InitKeyType = InitKeyType.Attribute,//从特性读取主键和自增列信息
                IsAutoCloseConnection = true,
                ConnectionString = Config.ConnectionString,
            };
            // The same configuration object is registered in the container later.
            _connectionConfig = connectionConfig;


            // This client is used only for schema setup and is disposed at the end; services get
            // the container's own client.
            using (SqlSugarClient db = new SqlSugarClient(connectionConfig))
            {
                // Every executed SQL statement is written to the console.
                db.Aop.OnLogExecuting = (sql, par) =>
                {
                    Console.WriteLine("sql语句：" + sql);
                };
                //创建数据库
                db.DbMaintenance.CreateDatabase();
                if (enableInitDb)
                {

                    db.CodeFirst.BackupTable().InitTables(types.ToArray());//第一次运行表结构生成

                }
                else
                {
                    db.CodeFirst.InitTables(types.ToArray());
                }
            }


        }

        private void MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            // Shows the window assigned to the application's MainWindow property.
            this.MainWindow.Show();
        }
    }
}
