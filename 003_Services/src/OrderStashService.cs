/*
 * Keeps orders set aside temporarily as OrderStash rows. SaveAsync inserts a mapped row. The other
 * methods read or delete rows scoped by the session's TenantId and user Id from YtSession:
 * TakeAsync removes one stash, ClearAsync removes all of the user's stashes, and GetListAsync maps
 * the user's stashes back to DTOs.
 */
using Entitys;
using Repository;
using Services.Dto;
using Services.Dto.CustomDict;
using Services.Dto.OrderStash;
using Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using AutoMapper;

namespace Services
{
    public class OrderStashService : IOrderStashService
    {
        private readonly OrderStashRepository _repository;

        public OrderStashService(OrderStashRepository repository)
        {
            _repository = repository;
        }
        /// <summary>
        /// 暂存订单
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<bool> SaveAsync(OrderStashDto dto)
        {
            var entity = MapperUtil.GetMapper().Map<OrderStashDto, OrderStash>(dto);
            // Overrides any CreationTime from the DTO with the save time.
            entity.CreationTime = DateTime.Now;
            return await _repository.InsertAsync(entity);
        }

        /// <summary>
        /// 拿走暂存
        /// </summary>
        /// <returns></returns>
        public async Task<bool> TakeAsync(Guid id)
        {
            // Matching tenant and creator as well as id means a stash owned by another user or
            // tenant is not deleted. The repository's result is returned as the success flag.
            return await _repository.DeleteAsync(x => x.Id == id
                && x.TenantId == YtSession<Guid>.TenantId
                && x.CreatorId == YtSession<Guid>.Id);
        }

        /// <summary>
        /// 清除暂存
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ClearAsync()
        {
            // Matches on the session user Id alone, so the user's stashes are removed whatever
            // their TenantId.
            return await _repository.DeleteAsync(x => x.CreatorId == YtSession<Guid>.Id);
        }

        /// <summary>
        /// 获取暂存订单
        /// </summary>
        /// <returns></returns>
        public async Task<List<OrderStashDto>> GetListAsync()
        {
            // Both tenant and creator are filtered in the query, so only the current user's
            // stashes in the current tenant come back.
            var data = await _repository.AsQueryable()
                .Where(x => x.TenantId == YtSession<Guid>.TenantId)
                .Where(x => x.CreatorId == YtSession<Guid>.Id)
                .ToListAsync();
            return MapperUtil.GetMapper().Map<List<OrderStash>, List<OrderStashDto>>(data);
        }
    }
}
