/*
 * Manages the current tenant's peripheral records and opens the cash box. Lookups, edits, status
 * changes and deletes filter by the tenant id held in YtSession, and results are mapped to
 * PeripheralDto through the shared mapper. A peripheral's Status flag is set true on add and by
 * EnableAsync, and false by StopAsync. OpenCashBoxAsync considers only cash-box drivers whose flag
 * is true.
 */
using System;
using System.Collections.Generic;
using Entitys;
using Services.Dto;
using Services.Interfaces;
using System.Threading.Tasks;
using Common;
using Common.Enums;
using Repository;
using Repositorys;
using Repositorys.Interface;
using SqlSugar;

namespace Services
{
    public class PeripheralService : IPeripheralService
    {
        private readonly PeripheralRepository _repository;

        public PeripheralService(PeripheralRepository repository)
        {
            _repository = repository;
        }

        public async Task<List<PeripheralDto>> GetListAsync(PeripheralType? type)
        {
            // Only the current tenant's rows are returned. When type is null or PeripheralType.Empty the
            // type filter is dropped and every peripheral of the tenant is listed.
            List<Peripheral> entity = await _repository.AsQueryable().Where(x =>  x.TenantId == YtSession<Guid>.TenantId)
                .WhereIF(type != null && type != PeripheralType.Empty, x => x.PeripheralType == type).ToListAsync();
            return MapperUtil.GetMapper().Map<List<Peripheral>, List<PeripheralDto>>(entity);
        }

        /// <summary>
        /// 根据类型获取外设详情
        /// </summary>
        public async Task<PeripheralDto> GetInfoAsync(PeripheralType type)
        {
            // Takes the first row of the given type for the tenant, whether it is enabled or not.
            var entity = await _repository.AsQueryable().Where(x => x.TenantId == YtSession<Guid>.TenantId).Where(x => x.PeripheralType == type).FirstAsync();
            return MapperUtil.GetMapper().Map<Peripheral,PeripheralDto>(entity);
        }

        /// <summary>
        /// 添加外设
        /// </summary>
        public async Task<bool> AddAsync(PeripheralDto input)
        {
            var entity = MapperUtil.GetMapper().Map<PeripheralDto, Peripheral>(input);
            // New peripherals start enabled, whatever status the DTO holds.
            entity.Status = true;
            return await _repository.InsertAsync(entity);
        }

        /// <summary>
        /// 修改外设信息
        /// </summary>
        public async Task<bool> Modify(PeripheralDto input)
        {
            var entity = await _repository.GetSingleAsync(x => x.Id == input.Id && x.TenantId == YtSession<Guid>.TenantId);
            // Maps the input into the loaded instance rather than a new one, so fields the mapping
            // leaves alone keep their stored values.
            entity=MapperUtil.GetMapper().Map<PeripheralDto, Peripheral>(input, entity);
            return  await _repository.UpdateAsync(entity);

        }

        public async Task<bool> StopAsync(Guid id)
        {
            // Stop and enable change only the Status flag of the tenant's row with this id, then
            // save it.
            var entity = await _repository.GetSingleAsync(x => x.Id == id && x.TenantId == YtSession<Guid>.TenantId);
            entity.Status = false;
            return  await _repository.UpdateAsync(entity);
        }

        public async Task<bool> EnableAsync(Guid id)
        {
            var entity = await _repository.GetSingleAsync(x => x.Id == id && x.TenantId == YtSession<Guid>.TenantId);
            entity.Status = true;
            return  await _repository.UpdateAsync(entity);
        }

        public async Task<bool> DeleteAsync(Guid id)
        {
            var res = await _repository.DeleteAsync(x => x.Id == id && x.TenantId == YtSession<Guid>.TenantId);
            if (res)
            {
                await _repository.DeleteAsync(x => x.Id == id && x.TenantId == YtSession<Guid>.TenantId);
            }
            return res;
        }
        
        /// <summary>
        /// 打开钱箱
        /// </summary>
        public async Task<bool> OpenCashBoxAsync()
        {
            // Picks the first enabled cash-box driver of the tenant; disabled ones are ignored.
            var cash = await _repository.AsQueryable().Where(x => x.TenantId == YtSession<Guid>.TenantId).Where(x => x.PeripheralType == PeripheralType.CashBoxDriver).Where(x=>x.Status==true).FirstAsync();
            // A missing row and a blank port both end in a CustomException with code -1 before any
            // hardware call.
            if (string.IsNullOrWhiteSpace(cash?.Port))
            {
                throw new CustomException("钱箱尚未配置,请前往设置中开启!", -1);
            }
            // The port text is corrected before opening, so a port stored as "LTP1" is opened as
            // "LPT1".
            CashBoxHelper.Open(cash.Port.Replace("LTP", "LPT"));
            return true;
        }
    }
}
