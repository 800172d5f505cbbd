/*
 * Periodic job that sends every local dining table with IsSync false to the message broker. Once
 * the broker confirms, it marks those tables as synced. Nothing runs until a tenant is set, every
 * failure is logged, and the next run retries.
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
                // Publishing is tried only when rows exist. A false result, from no connection or
                // no confirmation, leaves every flag false, so the same rows go out next time.
                if (data.Any() && AliAmqpHelper.Publish(new SyncModel<List<DiningTable>>() { Type = 2, Data = data }, routingKey: "msg.diningTableData.prod"))
                {
                    // 发布期间被改过的餐台不算已同步，下次再发；只写 IsSync 一列
                    var sent = data.ToDictionary(x => x.Id, x => JsonConvert.SerializeObject(x));
                    await repository.UpdateAsync(x => new DiningTable { IsSync = sent[x.Id] == JsonConvert.SerializeObject(x) }, x => sent.ContainsKey(x.Id));
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "DiningTableStatusSync error");
            }
        }
    }
}
