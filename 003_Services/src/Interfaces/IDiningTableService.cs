/*
 * Contract for dining tables and their areas: querying tables and areas, merging and joining
 * tables, opening a table, and reading or setting its status. It also takes in synced table and
 * area records, their deletions, and id-based clears. The filtered GetListAsync documents that a
 * table can be reopened only while idle, and a disabled table counts as idle.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Enums;
using Services.Dto.DiningTable;

namespace Services.Interfaces
{
    public interface IDiningTableService
    {
        /// <summary>
        /// 根据条件获取餐台列表
        /// </summary>
        /// <param name="keyword">关键词：菜品名（模糊搜索）、助记码（模糊查询）</param>
        /// <param name="status">
        /// 餐台状态0:空闲状态1:已开台2:已下单3:已下单，且已经开始用餐
        /// 当且仅当餐台状态为空闲状态时（餐台处于停用状态时也属于空闲状态）才能重新开台
        /// </param>
        /// <param name="diningTableAreaId">餐台分区Id</param>
        /// <param name="diningTableId">指定获取某个特定餐台</param>
        Task<List<DiningTableDto>> GetListAsync(string keyword, DiningTableStatus status, Guid? diningTableAreaId, Guid? diningTableId);

        /// <summary>
        /// 获取餐位列表
        /// </summary>
        Task<List<DiningTableDto>> GetListAsync();

        /// <summary>
        /// 根据分区获取餐台列表
        /// </summary>
        Task<List<DiningTableAreaDto>> GetAreaListAsync();

        /// <summary>
        /// Second area-list query, returning the same DiningTableAreaDto list type as
        /// GetAreaListAsync.
        /// </summary>
        Task<List<DiningTableAreaDto>> GetAreaListV1Async();

        /// <summary>
        /// 合并桌台
        /// </summary>
        Task<bool> MergeTableAsync(string orderNo, Guid toDiningTableId);
        /// <summary>
        /// 添加拼桌
        /// </summary>
        Task<bool> JointTableAsync(string orderNo, Guid toDiningTableId);

        /// <summary>
        /// 设置餐台状态
        /// （谨慎使用；功能未完善完全可能会引起业务异常）
        /// </summary>
        Task<bool> SetTableStatusAsync(Guid diningTableId, DiningTableStatus status);

        /// <summary>
        /// 餐台详情
        /// </summary>

        Task<DiningTableDto> GetInfoAsync(Guid diningTableId);

        /// <summary>
        /// Returns only the status of one table, not the full DiningTableDto that GetInfoAsync
        /// gives.
        /// </summary>
        Task<DiningTableStatus> GetDiningTableStatus(Guid diningTableId);

        /// <summary>
        /// Applies one table record received as a DiningTableSyncDto.
        /// </summary>
        Task<bool> SyncTableAsync(DiningTableSyncDto dto);

        Task<bool> SyncTableAreaAsync(DiningTableAreaDto dto);
        /// <summary>
        /// Deletion counterpart of SyncTableAreaAsync, taking the same DTO type.
        /// </summary>
        Task<bool> SyncDeleteTableAreaAsync(DiningTableAreaDto dto);

        /// <summary>
        /// Deletes by a full DiningTableDto, unlike the id-based clear methods below.
        /// </summary>
        Task<bool> SyncDeleteTableAsync(DiningTableDto dto);
        /// <summary>
        /// 开台
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<bool> CreateTableAsync(DiningTableCreateDto dto);

        /// <summary>
        /// Clears tables given as a collection of ids.
        /// </summary>
        Task<bool> SyncClearTableAsync(IEnumerable<Guid> ids);

        /// <summary>
        /// Same id-based clearing, applied to table areas.
        /// </summary>
        Task<bool> SyncClearTableAreaAsync(IEnumerable<Guid> ids);
    }
}
