/*
 * Periodic job that sends orders, together with their dishes, to the broker when the order or any
 * of its dishes is unsynced. After the broker confirms, it marks them as synced. An order already
 * synced that gains an unsynced dish is sent again in full. Without a tenant it does nothing, and
 * it logs any failure.
 */
using Common;
using Common.AliAmqp;
using Entitys;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using NLog;
using Quartz;
using Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LocalService.Job
{
    /// <summary>
    /// 订单数据同步：未同步的订单连同菜品发往云端
    /// </summary>
    public class OrderSyncOrder : IJob
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                if (YtSession<Guid>.TenantId == Guid.Empty)
                {
                    return;
                }
                var repository = App.Current.ServiceProvider.GetService<OrderInfoRepository>();
                var data = await repository.AsQueryable().Includes(x => x.Dishes)
                    .Where(x => !x.IsSync || x.Dishes.Any(d => !d.IsSync)).ToListAsync();
                if (data.Any() && AliAmqpHelper.Publish(new SyncModel<List<OrderInfo>>() { Type = 1, Data = data }, routingKey: "msg.orderData.prod"))
                {
                    // 发布期间被改过的订单和菜品不算已同步，下次再发；只写 IsSync 一列
                    var dishes = data.SelectMany(x => x.Dishes).ToDictionary(x => x.Id, x => JsonConvert.SerializeObject(x));
                    // Dish snapshots must be taken before this step. Clearing each order's dish
                    // list keeps dishes out of the order snapshots; doing it first would leave the
                    // dish map empty.
                    data.ForEach(x => x.Dishes = null);
                    var orders = data.ToDictionary(x => x.Id, x => JsonConvert.SerializeObject(x));
                    await repository.UpdateAsync(x => new OrderInfo { IsSync = orders[x.Id] == JsonConvert.SerializeObject(x) }, x => orders.ContainsKey(x.Id));
                    // Dishes are flagged in a second update after the orders. If this step fails,
                    // the orders stay flagged but are picked again later through the unsynced-dish
                    // condition.
                    await App.Current.ServiceProvider.GetService<OrderDishesRepository>().UpdateAsync(x => new OrderDishes { IsSync = dishes[x.Id] == JsonConvert.SerializeObject(x) }, x => dishes.ContainsKey(x.Id));
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "OrderSyncOrder error");
            }
        }
    }
}
