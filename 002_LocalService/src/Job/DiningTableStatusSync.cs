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
    /// 餐台状态同步：未同步的餐台发往云端
    /// </summary>
    public class DiningTableStatusSync : IJob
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
                var repository = App.Current.ServiceProvider.GetService<DiningTableRepository>();
                var data = await repository.GetListAsync(x => !x.IsSync);
                if (data.Any() && AliAmqpHelper.Publish(new SyncModel<List<DiningTable>>() { Type = 2, Data = data }, routingKey: "msg.diningTableData.prod"))
                {
                    data.ForEach(x => x.IsSync = true);
                    await repository.UpdateRangeAsync(data);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "DiningTableStatusSync error");
            }
        }
    }
}
