/*
 * Stores and reads print templates for the current tenant, mapping between DTOs and entities.
 * Saves work by deleting and then inserting: the single save replaces one template by Id, and the
 * list save replaces all of the tenant's templates. GetTemplateDataAsync returns the active
 * template for a ticket type and classify value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using Common.Enums;
using Entitys;
using Repositorys;
using Repository;
using Services.Dto.CustomPrintTemplate;
using Services.Interfaces;
using SqlSugar;

namespace Services
{
    public class CustomPrintTemplateService : ICustomPrintTemplateService
    {
        private readonly CustomPrintTemplateRepository _repository;

        public CustomPrintTemplateService(CustomPrintTemplateRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<bool> SaveOrUpdateAsync(CustomPrintTemplateDto dto)
        {
            var entity = MapperUtil.GetMapper().Map<CustomPrintTemplate>(dto);
            // CreationTime is set to the current time on every save, so replacing an existing
            // template also resets its creation time.
            entity.CreationTime = DateTime.Now;
            // Delete-then-insert acts as the update. Any row with this Id under YtSession.TenantId
            // is removed first, so the insert does not duplicate it. An unknown Id deletes
            // nothing, and the entity is simply added.
            await _repository.DeleteAsync(x => x.Id == dto.Id && x.TenantId == YtSession.TenantId);
            return await _repository.InsertAsync(entity);
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public async Task<bool> SaveOrUpdateAsync(List<CustomPrintTemplateDto> list)
        {
            // All of the tenant's templates are removed before the insert, so any template missing
            // from the list is gone afterwards, and an empty list leaves the tenant with none.
            await _repository.DeleteAsync(x => x.TenantId == YtSession.TenantId);
            var entityList = MapperUtil.GetMapper().Map<List<CustomPrintTemplate>>(list);
            foreach (var entity in entityList)
            {
                entity.CreationTime = DateTime.Now;
            }
            return await _repository.InsertRangeAsync(entityList);
        }

        /// <summary>
        /// 获取
        /// </summary>
        /// <returns></returns>
        public async Task<List<CustomPrintTemplateDto>> GetListAsync()
        {
            var list = await _repository.GetListAsync();
            return MapperUtil.GetMapper().Map<List<CustomPrintTemplateDto>>(list);
        }
        
        /// <summary>
        /// 获取模板数据
        /// </summary>
        /// <returns></returns>
        public async Task<CustomPrintTemplateDto> GetTemplateDataAsync(TicketType ticketType,int classify)
        {
            // Only a template with Status true qualifies; if several match, the first one the
            // repository returns is used.
            var info = await _repository.GetFirstAsync(x => x.TicketType == (int)ticketType && x.Status == true && x.Classify == classify && x.TenantId == YtSession.TenantId);
            return MapperUtil.GetMapper().Map<CustomPrintTemplateDto>(info);
        }

    }
}
