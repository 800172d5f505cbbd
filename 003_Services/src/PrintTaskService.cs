/*
 * Stores print jobs, records the status reported back by print clients, lists jobs, and resends a
 * stored job. Each job row keeps the serialized client print model in Content.
 * ReSendPrintTaskAsync copies a row into a new one, rewrites the model's id inside that content to
 * the new row id, and pushes it through PrintChannelHelper.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using Common.Enums;
using Entitys;
using Newtonsoft.Json;
using Repository;
using Repositorys;
using Services.Dto;
using Services.Dto.CustomPrintTemplate;
using Services.Interfaces;

namespace Services
{
    public class PrintTaskService : IPrintTaskService
    {
        private readonly PrintTaskRepository _repository;

        public PrintTaskService(PrintTaskRepository repository)
        {
            _repository = repository;
        }

        public async Task<bool> AddAsync(PrintTaskDto input)
        {
            var entity=MapperUtil.GetMapper().Map<PrintTaskDto, PrintTask>(input);
            entity.CreationTime = DateTime.Now;
            return await  _repository.InsertAsync(entity);
        }

        /// <summary>
        /// 客户端写入状态通知
        /// </summary>
        public async Task<bool> StatusNotificationAsync(PrintStatusNotificationDto input)
        {
            // Only the tenant's task with the reported id is updated, and only its Status and
            // Reason change.
            var entity = await _repository.GetSingleAsync(x => x.Id == input.Id && x.TenantId == YtSession<Guid>.TenantId);
            entity.Status = input.Status;
            entity.Reason = input.Reason;
            return  await _repository.UpdateAsync(entity);
        }
    /// <summary>
    /// 获取打印记录列表
    /// </summary>
    public  async Task<List<PrintTaskSimpleDto>> GetListAsync(PrintTaskRequestDto request)
    {
        // Each optional filter applies only when it is set: a non-blank OrderNo or Keyword, a
        // PrintId that is neither null nor Guid.Empty, and a TicketType above zero. Keyword
        // matches the order number or the content. Rows come newest first, one page at a time.
        List<PrintTask> entity = await _repository.AsQueryable()
            .Where(x=>x.TenantId==YtSession<Guid>.TenantId)
            .WhereIF(!string.IsNullOrWhiteSpace(request.OrderNo), x=>x.OrderNo.Contains(request.OrderNo))
            .WhereIF(request.PrintId != null && request.PrintId != Guid.Empty, x => x.DeviceId == request.PrintId)
            .WhereIF(request.TicketType>0, x => x.TicketType == request.TicketType)
            .WhereIF(!string.IsNullOrWhiteSpace(request.Keyword), x => x.OrderNo.Contains(request.Keyword) || x.Content.Contains(request.Keyword))
            .OrderByDescending(x=>x.CreationTime)
            .ToPageListAsync(request.PageIndex,request.PageSize);
        var dto = MapperUtil.GetMapper().Map<List<PrintTask>, List<PrintTaskSimpleDto>>(entity);
        foreach (var item in dto)
        {
            // The numeric ticket type is cast to the TicketType enum to fill in its description
            // text.
            item.TicketTypeName=EnumHelper.ToDescription((TicketType)item.TicketType);
        }
        return dto;
    }

    /// <summary>
    /// 重新发送打印任务
    /// </summary>
    public async Task<bool> ReSendPrintTaskAsync(ReSendPrintTaskDto input) {
        var entity = await _repository.GetSingleAsync(x => x.Id == input.Id && x.TenantId == YtSession<Guid>.TenantId);
        // The copy points back to the row it was made from through SourceTaskId, so resending a
        // resend links to the previous copy, not the first job.
        entity.SourceTaskId = input.Id;
        entity.Id = Guid.NewGuid();
        entity.IsReSend = true;
        var printModel = JsonConvert.DeserializeObject<ClientPrintModel<CustomPrintTemplateDto>>(entity.Content);

        // The content's id is set to the new row's Id so the resent job is identified as the copy
        // rather than the original.
        printModel.id = entity.Id;
        var content=JsonConvert.SerializeObject(printModel);
        // The new row is inserted before the job is written to the print channel, so a status
        // report for it finds the row.
        entity.Content = content;
        await _repository.InsertAsync(entity);
        await PrintChannelHelper<CustomPrintTemplateDto>.WriteAsync(content);
        return true;
    }
}
}
