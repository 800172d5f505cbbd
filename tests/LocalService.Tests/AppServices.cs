using AutoMapper;
using Common;
using Common.ServiceApi;
using Entitys;
using Microsoft.Extensions.DependencyInjection;
using Repository;
using Repositorys;
using Services;
using Services.Interfaces;
using SqlSugar;
using System;
using System.IO;
using System.Linq;

namespace LocalService.Tests
{
    /// <summary>
    /// The services as 002_LocalService/src/App.xaml.cs builds them: a plain mirror of its registrations
    /// (same order and lifetimes; the two MainWindow gRPC classes are WPF types and left out), on a new
    /// SQLite temp file with the tables made as App.InitDb makes them, and the mapping set as App.ConfigMap sets it.
    /// Keep it in step with App.xaml.cs.
    /// </summary>
    public static class AppServices
    {
        public static ServiceProvider Build()
        {
            // The file name carries a Guid in N format, 32 hex digits with no hyphens, so each
            // Build call gets a database of its own and rows written through one provider never
            // show up in another.
            var connectionConfig = new ConnectionConfig()
            {
                DbType = DbType.Sqlite,
                InitKeyType = InitKeyType.Attribute,
                IsAutoCloseConnection = true,
                ConnectionString = $"DataSource={Path.Combine(Path.GetTempPath(), $"localservice-{Guid.NewGuid():N}.db")}",
            };
            // This client only creates the file and tables. The ISqlSugarClient singleton
            // registered below is a separate instance on the same connection string, so in the
            // SqlSugar stub both share one lock and their operations run one after another.
            using (var db = new SqlSugarClient(connectionConfig))
            {
                db.DbMaintenance.CreateDatabase();
                // Only types whose namespace is exactly Entitys are passed, so types in a
                // sub-namespace get no table. Each passed type may have only column types that
                // EntityInfo.SqlType accepts, or InitTables throws.
                db.CodeFirst.InitTables(typeof(OrderInfo).Assembly.GetTypes().Where(c => c.Namespace == "Entitys").ToArray());
            }

            ServiceCollection services = new ServiceCollection();
            // The singleton services that take these repositories get them from the root provider,
            // where a scoped registration yields one instance for the provider's whole life.
            // BuildServiceProvider is called without scope validation, so this does not throw.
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

            // The container builds the ISqlSugarClient singleton by passing this same
            // ConnectionConfig instance to the SqlSugarClient constructor, so every service works
            // on the temp file created above.
            services.AddSingleton(connectionConfig);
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
            // Transient, so each resolution of these API classes returns a new instance.
            services.AddTransient<MemberServiceApi>();
            services.AddTransient<ActivationApi>();
            services.AddTransient<PaymentApi>();
            services.AddTransient<TuanGouServiceApi>();
            // Built with default options, so scopes are not validated and no service is created
            // until first requested.
            var provider = services.BuildServiceProvider();

            // MappingConfiguration is a static on MapperUtil, so each Build replaces the
            // configuration set by any earlier call in the same process.
            MapperUtil.MappingConfiguration = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<MapProfile>();
            });
            return provider;
        }

        /// <summary>
        /// The services signed in as the seeded cashier "1001" of tenant "10001" at the cloud stand-in,
        /// with the caller's token set as the web endpoint sets it (synchronous, so the token stays set for the caller).
        /// </summary>
        public static ServiceProvider SignedIn()
        {
            StandIns.EnsureStarted();
            var provider = Build();
            // GetAwaiter().GetResult() blocks until the login ends and rethrows its exception
            // unwrapped, rather than inside an AggregateException as Result would.
            var account = provider.GetService<IAccountService>().LoginAsync("10001", "1001", "123456").GetAwaiter().GetResult();
            YtSession<string>.Token = account.Token;
            return provider;
        }
    }
}

namespace LocalService
{
    /// <summary>
    /// Test double for the WPF App (which cannot run here): holds the service provider that the linked
    /// EventBus and Job code reads through App.Current.ServiceProvider.
    /// </summary>
    public class App
    {
        /// <summary>
        /// The instance is created once, when the type is first used. ServiceProvider starts null,
        /// so code reading it gets null until a test assigns a provider.
        /// </summary>
        public static App Current { get; } = new App();

        public IServiceProvider ServiceProvider { get; set; }
    }
}
