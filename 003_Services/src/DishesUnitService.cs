/*
 * Saves and lists dish units, mapping between DishesUnitDto and the DishesUnit entity. A save
 * replaces the tenant's row with the same Id by deleting it and then inserting the mapped entity.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using Entitys;
using Repositorys;
using Repository;
using Services.Dto.DishesUnit;
using Services.Interfaces;
using SqlSugar;

namespace Services
{
    public class DishesUnitService:IDishesUnitService
    {
        private readonly DishesUnitRepository _repository;

        public DishesUnitService(DishesUnitRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// 保存菜单单位
        /// </summary>
        /// <param name="dto"></param>
        public async Task<bool> SaveOrUpdateAsync(DishesUnitDto dto)
        {
            var entity = MapperUtil.GetMapper().Map<DishesUnit>(dto);
            // Deleting first turns the insert into an update for an existing Id; with an unknown
            // Id nothing is deleted and the insert adds a new row.
            await _repository.DeleteAsync(x => x.Id == dto.Id && x.TenantId == YtSession.TenantId);
            return await _repository.InsertAsync(entity);
        }

        /// <summary>
        /// 获取菜单单位列表
        /// </summary>
        public async Task<List<DishesUnitDto>> GetListAsync()
        {
            var list = await _repository.GetListAsync();
            return MapperUtil.GetMapper().Map<List<DishesUnitDto>>(list);
        }

    }
}
