using Common;
using Common.AliAmqp;
using Entitys;
using Microsoft.Extensions.DependencyInjection;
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
                    var dishes = data.SelectMany(x => x.Dishes).ToList();
                    data.ForEach(x => x.IsSync = true);
                    dishes.ForEach(x => x.IsSync = true);
                    await repository.UpdateRangeAsync(data);
                    await App.Current.ServiceProvider.GetService<OrderDishesRepository>().UpdateRangeAsync(dishes);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "OrderSyncOrder error");
            }
        }
    }
}
