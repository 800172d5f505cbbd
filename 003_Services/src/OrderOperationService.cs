/*
 * Records and lists per-order operation log entries for the current tenant. WriteAsync maps a DTO
 * to an OrderOperation row, stamps it with the session user's real name, the current time and a
 * device label taken from the session, and inserts it. The three-argument overload only builds
 * that DTO and passes it on. GetListAsync returns one page of the tenant's entries with their
 * Order loaded.
 */
using System;
using System.Collections.Generic;
using Entitys;
using Repository;
using Repositorys;
using Services.Dto.OrderOperation;
using Services.Interfaces;
using System.Threading.Tasks;
using Common;
using Common.Enums;
using System.Linq;
using SqlSugar;

namespace Services
{
    public class OrderOperationService : IOrderOperationService
    {
        private readonly OrderOperationRepository _repository;

        public OrderOperationService(OrderOperationRepository repository)
        {
            _repository = repository;
        }
        /// <summary>
        /// 写日志
        /// </summary>
        public async Task<bool> WriteAsync(OrderOperationWriteDto dto) {
            // Any exception, including one from reading the session or from the insert, becomes a
            // false result, so a failed log write never throws to the caller.
            try
            {
                var session = YtSession<AccountSession>.CurrentUser;
                OrderOperation entity = MapperUtil.GetMapper().Map<OrderOperationWriteDto, OrderOperation>(dto);
                entity.CreateBy = session.RealName;
                entity.CreationTime = DateTime.Now;
                // The label comes only from the session: device type 0 gives "pos" and any other
                // value gives "mobile". It replaces whatever Device the DTO carried.
                entity.Device = YtSession<int>.DeviceType == 0 ? "pos" : "mobile";
                return await _repository.InsertAsync(entity);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 写日志
        /// </summary>
        public Task<bool> WriteAsync(string orderNo, OrderOperationType type, string content)
        {
            return WriteAsync(new OrderOperationWriteDto()
            {
                OrderNo = orderNo,
                Content = content,
                Type = type,
                Device = "pos"
            });
        }
        /// <summary>
        /// 获取日志列表
        /// </summary>
        public async Task<List<OrderOperationDto>> GetListAsync(OrderOperationRequestDto request)
        {
            List<OrderOperation> entity = await _repository.AsQueryable().Includes(x=>x.Order).Where(x => x.TenantId == YtSession<Guid>.TenantId).ToPageListAsync(request.PageIndex,request.PageSize);
            return MapperUtil.GetMapper().Map<List<OrderOperation>,List<OrderOperationDto>>(entity);
        }



    }
}
