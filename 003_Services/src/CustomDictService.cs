/*
 * Stores and reads custom dictionary entries through one CustomDictRepository and the shared
 * AutoMapper instance. SaveOrUpdateAsync replaces the current tenant's entries of one Type by
 * deleting them and then inserting the mapped DTO. GetListAsync maps whatever the repository
 * returns back to DTOs.
 */
using Entitys;
using Repository;
using Services.Dto;
using Services.Dto.CustomDict;
using Services.Dto.Members;
using Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using AutoMapper;

namespace Services
{
    public class CustomDictService : ICustomDictService
    {
        private readonly CustomDictRepository _repository;

        public CustomDictService(CustomDictRepository repository)
        {
            _repository = repository;
        }
        /// <summary>
        /// 保存自定义菜单
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<bool> SaveOrUpdateAsync(CustomDictDto dto)
        {
            var customDict = MapperUtil.GetMapper().Map<CustomDictDto, CustomDict>(dto);
            // Set after mapping, so any CreationTime carried in the DTO is replaced by the save
            // time.
            customDict.CreationTime = DateTime.Now;
            // Deleting before inserting lets one call both create and replace: rows with this Type
            // in the session tenant are removed, then the new entity is added.
            await _repository.DeleteAsync(x => x.Type == dto.Type && x.TenantId == YtSession<Guid>.TenantId);
            return await _repository.InsertAsync(customDict);
        }

        /// <summary>
        /// 获取自定义菜单
        /// </summary>
        /// <returns></returns>
        public async Task<List<CustomDictDto>> GetListAsync()
        {
            var customDict = await _repository.GetListAsync();

            return MapperUtil.GetMapper().Map<List<CustomDict>, List<CustomDictDto>>(customDict);
        }
    }
}
