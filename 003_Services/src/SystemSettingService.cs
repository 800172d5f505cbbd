/*
 * Stores key-value system settings for the current tenant and reads them back as DTOs. A save
 * replaces the tenant's row with the same Key by deleting it and then inserting the mapped entity.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using Entitys;
using Repositorys;
using Repository;
using Services.Dto.SystemSetting;
using Services.Interfaces;
using SqlSugar;

namespace Services
{
    public class SystemSettingService:ISystemSettingService
    {
        private readonly SystemSettingRepository _repository;

        public SystemSettingService(SystemSettingRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// 保存或修改
        /// </summary>
        /// <param name="dto"></param>
        public async Task<bool> SaveOrUpdateAsync(SystemSettingDto dto)
        {
            var entity = MapperUtil.GetMapper().Map<SystemSetting>(dto);
            // Key acts as the identity, so saving OrderCallTimeoutTime again replaces the earlier
            // row instead of adding another one alongside it.
            await _repository.DeleteAsync(x => x.Key == dto.Key && x.TenantId == YtSession.TenantId);
            return await _repository.InsertAsync(entity);
        }

        /// <summary>
        /// 获取系统设置列表
        /// </summary>
        public async Task<List<SystemSettingDto>> GetListAsync()
        {
            var list = await _repository.GetListAsync();
            return MapperUtil.GetMapper().Map<List<SystemSettingDto>>(list);
        }
        
        /// <summary>
        /// 根据Key取信息
        /// </summary>
        public async Task<SystemSettingDto> GetAsync(string key)
        {
            var info =await _repository.GetFirstAsync(x => x.Key == key && x.TenantId == YtSession.TenantId);
            // An unknown key returns an empty SystemSettingDto, not null, so callers must check
            // its fields to tell that a setting is missing.
            if (info == null)
            {
                return new SystemSettingDto();
            }
            return MapperUtil.GetMapper().Map<SystemSettingDto>(info);
        }
        
    }
}
