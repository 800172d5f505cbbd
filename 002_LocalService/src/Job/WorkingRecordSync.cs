/*
 * Periodic job that hands the work to the sync method of the concrete WorkingRecordService. Unlike
 * the other jobs, it has no tenant check or error handling of its own.
 */
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Services;
using Services.Interfaces;
using System.Threading.Tasks;

namespace LocalService.Job
{
    /// <summary>
    /// 交班记录同步：由 WorkingRecordService 发送未同步的记录
    /// </summary>
    public class WorkingRecordSync : IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {
            await ((WorkingRecordService)App.Current.ServiceProvider.GetService<IWorkingRecordService>()).WorkingRecordSync();
        }
    }
}
