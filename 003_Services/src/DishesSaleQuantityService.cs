/*
 * Tracks per-dish sale limits. A limited dish carries a Count and a setting time, and its
 * remaining quantity is Count minus its non-returned order-dish rows created since that time.
 * Reads load the limited dishes, map them to DTOs, and then subtract sales found through the
 * order-dishes repository. Writes change the limit fields on a dish entity and save them with the
 * repository's update calls.
 */
using AutoMapper;
using Common;
using Entitys;
using Repository;
using Services.Dto.DishesSaleQuantity;
using Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Services
{
    public class DishesSaleQuantityService : IDishesSaleQuantityService
    {
        private readonly DishesRepository _repository;
        private readonly OrderDishesRepository _orderDishesRepository;
        public DishesSaleQuantityService(DishesRepository repository,OrderDishesRepository orderDishesRepository)
        {
            _repository = repository;
            _orderDishesRepository = orderDishesRepository;
        }
        public async Task<List<DishesSaleQuantityDto>> GetListAsync()
        {
            _repository.AsSugarClient().Close();
            var result = await _repository.GetListAsync(x => x.IsSaleQuantityControl == true);
            var dto = MapperUtil.GetMapper().Map<List<Dishes>, List<DishesSaleQuantityDto>>(result);
            // One order query (returned dishes left out) starts at the earliest setting date among the
            // limited dishes, and the loop below narrows it per dish, so only one round trip is made.
            var minSettingDate =  result.Min(x => x.SaleQuantityControlSettingDate);
            var orderDishes = await _orderDishesRepository.AsQueryable().Where(x=>x.CreationTime>= minSettingDate && !x.IsReturn).Where(x => result.Select(r => r.Id).Contains(x.DishesId)).ToListAsync();
            foreach (var item in dto)
            {
                // Each matching order-dish row counts as one sold unit. For example, Count 50 with
                // 12 non-returned rows since the setting time gives ResidueCount 38. The result is
                // not clamped, so it goes negative once rows exceed Count.
                var num = orderDishes.Where(x => x.CreationTime >= item.SaleQuantityControlSettingDate).Count(x=>x.DishesId == item.Id);
                item.ResidueCount = item.Count - num;
            }
            return dto;
        }
        /// <summary>
        /// Works like GetListAsync, but it passes the whole order filter to one GetList predicate.
        /// </summary>
        public List<DishesSaleQuantityDto> GetList()
        {
            var result = _repository.GetList(x => x.IsSaleQuantityControl == true);
            var dto = MapperUtil.GetMapper().Map<List<Dishes>, List<DishesSaleQuantityDto>>(result);
            var minSettingDate = result.Min(x => x.SaleQuantityControlSettingDate);
            var orderDishes = _orderDishesRepository.GetList(x => x.CreationTime >= minSettingDate && !x.IsReturn && result.Select(r => r.Id).Contains(x.DishesId));
            foreach (var item in dto)
            {
                // A dish with a null setting date counts no sales here, so its ResidueCount equals
                // its Count.
                var num = orderDishes.Where(x => item.SaleQuantityControlSettingDate != null && x.CreationTime >= item.SaleQuantityControlSettingDate).Count(x => x.DishesId == item.Id);
                item.ResidueCount = item.Count - num;
            }
            return dto;
        }
        /// <summary>
        /// Stamping DateTime.Now restarts the sales window. Sales made before this call stop
        /// counting, even when the Count stays the same. Returns false when no dish has that id.
        /// </summary>
        public async Task<bool> SetCountAsync(SettingDishesSaleQuantityDto dto)
        {
            var entity = await _repository.GetSingleAsync(x => x.Id == dto.DishesId);
            if (entity == null) return false;
            entity.Count = dto.Count;
            entity.IsSaleQuantityControl = true;
            entity.SaleQuantityControlSettingDate = DateTime.Now;
            return await _repository.UpdateAsync(entity);
        }

        /// <summary>
        /// Resets Count, the flag and the setting date. Returns false when the dish does not exist.
        /// </summary>
        public async Task<bool> CancelInventorySettingAsync(Guid dishesId)
        {
            var entity = await _repository.GetSingleAsync(x => x.Id == dishesId);
            if (entity == null) return false;
            entity.Count = 0;
            entity.IsSaleQuantityControl = false;
            entity.SaleQuantityControlSettingDate = null;
            return await _repository.UpdateAsync(entity);
        }

        /// <summary>
        /// Unlike CancelInventorySettingAsync, this sets Count to 1000 and keeps the setting date.
        /// All dishes are saved in one UpdateRangeAsync call.
        /// </summary>
        public async Task<bool> CancelAllSettingAsync()
        {
            var dishesList = await _repository.GetListAsync(x => x.IsSaleQuantityControl == true);
            foreach (var dishes in dishesList)
            {
                dishes.IsSaleQuantityControl = false;
                dishes.Count = 1000;
            }
            return await _repository.UpdateRangeAsync(dishesList);
        }
    }
}
