/*
 * Saves payment methods and lists the current tenant's methods ordered by Sort, optionally
 * narrowed to those shown at the cashier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Entitys;
using Repositorys;
using Repository;
using Services.Dto;
using Services.Dto.PaymentMethod;
using Services.Interfaces;
using SqlSugar;

namespace Services
{
   public class PaymentMethodService:IPaymentMethodService
    {
        private readonly PaymentMethodRepository _repository;

        public PaymentMethodService(PaymentMethodRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="dto"></param>
        public async Task<bool> SaveOrUpdateAsync(PaymentMethodDto dto)
        {
            var entity = MapperUtil.GetMapper().Map<PaymentMethod>(dto);
            // There is no delete step here; whether the entity is inserted or updated is left to
            // the repository's InsertOrUpdateAsync.
            return await _repository.InsertOrUpdateAsync(entity);
        }

        /// <summary>
        /// 获取支付方式列表
        /// </summary>
        /// <param name="isCashier">是否收银台</param>
        public async Task<List<PaymentMethodDto>> GetListAsync(bool isCashier)
        {
            // WhereIF adds the Status == 1 and IsClientDisplay filter only when isCashier is true.
            // Otherwise every payment method of the tenant is returned, enabled or not.
            var list = await _repository.AsQueryable()
                .Where(x => x.TenantId == YtSession.TenantId)
                .WhereIF(isCashier, x => x.Status == 1&&x.IsClientDisplay)
                .ToListAsync();
            // Sorting by Sort happens in memory after the query has run.
            return MapperUtil.GetMapper().Map<List<PaymentMethodDto>>(list.OrderBy(x=>x.Sort).ToList());
        }
    }
}
