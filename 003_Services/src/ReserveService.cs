/*
 * Stores reservation times per tenant and lists those falling on one day. Submit takes no input
 * and records the calling tenant with the current time, and the list query reads one calendar day
 * of that tenant's reservations.
 */
using Common;
using Entitys;
using Repository;
using Services.Dto.Reserve;
using Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services
{
    public class ReserveService : IReserveService
    {
        private readonly ReserveRepository _repository;

        public ReserveService(ReserveRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// 提交预定：接口不带参数，记下当前租户此刻的一条预定
        /// </summary>
        public async Task<bool> SubmitAsync()
        {
            // The tenant comes from the session, so the reservation is filed under whichever
            // tenant makes the call.
            return await _repository.InsertAsync(new Reserve { TenantId = YtSession<Guid>.TenantId, ReserveDate = DateTime.Now });
        }

        /// <summary>
        /// 某一天的预定列表
        /// </summary>
        public async Task<List<ReserveDto>> GetListAsync(ReserveRequestDto request)
        {
            var tenantId = YtSession<Guid>.TenantId;
            var start = request.ReserveDate.Date;
            // Half-open range from midnight to the next midnight covers the whole date: 23:59:59
            // is included, the next day's 00:00 is not.
            var end = start.AddDays(1);
            var list = await _repository.GetListAsync(x => x.TenantId == tenantId && x.ReserveDate >= start && x.ReserveDate < end);
            return MapperUtil.GetMapper().Map<List<Reserve>, List<ReserveDto>>(list);
        }
    }
}
