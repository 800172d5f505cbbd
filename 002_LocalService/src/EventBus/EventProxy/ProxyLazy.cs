/*
 * Routes one cloud push to a table or dish sync method chosen by its event type, turning the
 * payload into the DTO that method takes. The shared instance resolves both services from the
 * application's provider on each call and awaits the chosen task. It logs any failure instead of
 * rethrowing it.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using NLog;
using Services;
using Services.Dto.DiningTable;
using Services.Dto.Dishes;
using Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LocalService.EventBus.EventProxy
{
    /// <summary>
    /// 事件代理：把云端推送按类型交给餐台、菜品服务的同步方法
    /// </summary>
    public class ProxyLazy
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance only once, even when several
        /// threads read it first.
        /// </summary>
        private static readonly Lazy<ProxyLazy> _lazy = new Lazy<ProxyLazy>(() => new ProxyLazy());
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public static ProxyLazy Value => _lazy.Value;

        /// <summary>
        /// 分发一条推送，message 为数据的 JSON 文本
        /// </summary>
        public async Task SetEvent<T>(EventsDefinition definition, T message)
        {
            // A string is taken as JSON text already. Any other object is serialized, so both
            // kinds go through the same typed deserialization below.
            var json = message as string ?? JsonConvert.SerializeObject(message);
            // Deserializing inside the chosen switch arm means only that arm's type is parsed, and
            // a parse error is raised inside the try block.
            TDto Read<TDto>() => JsonConvert.DeserializeObject<TDto>(json);
            try
            {
                var table = App.Current.ServiceProvider.GetService<IDiningTableService>();
                var dishes = App.Current.ServiceProvider.GetService<IDishesService>();
                await (definition switch
                {
                    EventsDefinition.DiningTable => table.SyncTableAsync(Read<DiningTableSyncDto>()),
                    EventsDefinition.DiningTableDelete => table.SyncDeleteTableAsync(Read<DiningTableDto>()),
                    EventsDefinition.DiningTableClear => table.SyncClearTableAsync(Read<List<Guid>>()),
                    EventsDefinition.DiningTableArea => table.SyncTableAreaAsync(Read<DiningTableAreaDto>()),
                    EventsDefinition.DiningTableAreaDelete => table.SyncDeleteTableAreaAsync(Read<DiningTableAreaDto>()),
                    EventsDefinition.DiningTableAreaClear => table.SyncClearTableAreaAsync(Read<List<Guid>>()),
                    EventsDefinition.Dishes => dishes.SyncDishesAsync(Read<DishesSyncDto>()),
                    EventsDefinition.DishesDelete => dishes.SyncDeleteDishesAsync(Read<List<Guid>>()),
                    EventsDefinition.DishesClear => ((DishesService)dishes).SyncClearDishesAsync(Read<List<Guid>>()),
                    EventsDefinition.DishesClassify => dishes.SyncDishesClassifyAsync(Read<DishesClassifyDto>()),
                    EventsDefinition.DishesClassifyDelete => dishes.SyncDeleteDishesClassifyAsync(Read<List<Guid>>()),
                    EventsDefinition.DishesClassifyClear => ((DishesService)dishes).SyncClearDishesClassifyAsync(Read<List<Guid>>()),
                    _ => Task.FromResult(false)
                });
            }
            catch (Exception ex)
            {
                // 推送来自 async void 的 MQTT 回调，异常在此记录，不让程序退出
                _logger.Error(ex, $"推送处理失败：{definition}");
            }
        }
    }
}
