/*
 * Keeps second-screen settings keyed by Type and tenant, mapping them to and from DTOs. A save
 * replaces the tenant's row of that Type. SetStatusAsync switches Status on every row the
 * repository returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Entitys;
using Repositorys;
using Repository;
using Services.Dto.SecondScreenSetting;
using Services.Interfaces;
using SqlSugar;

namespace Services
{
    public class SecondScreenSettingService:ISecondScreenSettingService
    {
        private readonly SecondScreenSettingRepository _repository;

        public SecondScreenSettingService(SecondScreenSettingRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// 保存第二屏设置
        /// </summary>
        /// <param name="dto"></param>
        public async Task<bool> SaveOrUpdateAsync(SecondScreenSettingDto dto)
        {
            var entity = MapperUtil.GetMapper().Map<SecondScreenSetting>(dto);
            // Deleting by Type rather than by Id makes Type the key, so saving a DTO for an
            // existing Type replaces that setting whatever Id it carries.
            await _repository.DeleteAsync(x => x.Type == dto.Type && x.TenantId == YtSession.TenantId);
            return await _repository.InsertAsync(entity);
        }

        /// <summary>
        /// 获取第二屏设置列表
        /// </summary>
        public async Task<List<SecondScreenSettingDto>> GetListAsync()
        {
            var list = await _repository.GetListAsync();
            // The list is sorted by Type in memory before mapping.
            return MapperUtil.GetMapper().Map<List<SecondScreenSettingDto>>(list.OrderBy(x=>x.Type).ToList());
        }

        public async Task<SecondScreenSettingDto> GetAsync(int type)
        {
            var info =await _repository.GetFirstAsync(x => x.Type == type && x.TenantId == YtSession.TenantId);
            // A missing Type yields an empty DTO instead of null, so callers get default values
            // without a null check.
            if (info == null)
            {
                return new SecondScreenSettingDto();
            }
            return MapperUtil.GetMapper().Map<SecondScreenSettingDto>(info);
        }
        
        /// <summary>
        /// 设置全部状态
        /// </summary>
        /// <param name="status"></param>
        public async Task<bool> SetStatusAsync(bool status)
        {
            var list= await _repository.GetListAsync();
            foreach (var item in list)
            {
                item.Status = status;
            }
            // All rows are written back in one UpdateRangeAsync call after the loop sets the same
            // Status on each of them.
            return await _repository.UpdateRangeAsync(list);
        }
        
    }
}
