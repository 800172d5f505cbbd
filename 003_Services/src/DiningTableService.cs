/*
 * Manages dining tables and their areas. It lists tables with a timer text and a bill amount for
 * each, changes table status, merges or joins orders across tables, and creates, updates or
 * deletes tables and areas from sync calls. Entities come from the repositories and are mapped to
 * DTOs through MapperUtil. The list methods then change only those DTOs and write nothing back.
 * Status and order changes clear IsSync before saving. MergeTableAsync and JointTableAsync both
 * end in MoveOrderAsync, which saves the order and then sets the status of the source and target
 * tables through SetTableStatusAsync.
 */
using AutoMapper;
using Common;
using Common.Enums;
using Entitys;
using Newtonsoft.Json;
using Repository;
using Services.Dto.DiningTable;
using Services.Dto.Orders;
using Services.Interfaces;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Services
{
    public class DiningTableService : IDiningTableService
    {
        /// <summary>
        /// The table repository is the main store. The other repositories supply orders, areas,
        /// ordered dishes and system settings for the list, merge and join logic.
        /// </summary>
        private readonly DiningTableRepository _repository;
        private readonly OrderInfoRepository _orderInfoRepository;
        private readonly DiningTableAreaRepository _diningTableAreaRepository;
        private readonly OrderDishesRepository _orderDishesRepository;
        private readonly SystemSettingRepository _systemSettingRepository;
        public DiningTableService(DiningTableRepository repository,
            OrderInfoRepository orderInfoRepository
            , DiningTableAreaRepository diningTableAreaRepository,
            OrderDishesRepository orderDishesRepository,
            SystemSettingRepository systemSettingRepository)
        {
            _repository = repository;
            _orderInfoRepository = orderInfoRepository;
            _diningTableAreaRepository = diningTableAreaRepository;
            _orderDishesRepository = orderDishesRepository;
            _systemSettingRepository = systemSettingRepository;
        }
        #region  查询 获取

        /// <summary>
        /// 获取列表
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="status"></param>
        /// <param name="diningTableAreaId"></param>
        /// <param name="diningTableId"></param>
        /// <returns></returns>
        public async Task<List<DiningTableDto>> GetListAsync(string keyword, DiningTableStatus status, Guid? diningTableAreaId, Guid? diningTableId)
        {
            #region  桌台列表
            var list = await _repository.GetListAsync(keyword, status, diningTableAreaId, diningTableId);
            var dtos = MapperUtil.GetMapper().Map<List<DiningTable>, List<DiningTableDto>>(list);
            #endregion

            // 计算一下当前订单 时间 提供计时器使用
            var orders = new List<OrderDto>();
            // Collects the orders of every table into one list, so that the dishes for all tables
            // can be loaded in a single query.
            foreach (var dto in dtos)
            {
                orders.AddRange(dto.Orders);
            }

            // One repository call filters dishes by the collected order ids. Each table's dishes
            // are picked out of this result in memory further down.
            var orderDishesList = await _orderDishesRepository.GetListAsync(x => orders.Select(c => c.Id).Contains(x.OrderId));

            // The current time is taken once, so every table's elapsed minutes are measured
            // against the same moment.
            var date = DateTime.Now;
            // All settings are read and the TableTimePresentationRules key is searched in memory.
            // If the key is missing, systemSetting is null, the Value check fails and the minutes
            // format is kept.
            var systemSetting = (await _systemSettingRepository.GetListAsync()).FirstOrDefault(x => x.Key == "TableTimePresentationRules");
            foreach (var item in dtos)
            {
                if (item.Orders.Any())
                {
                    // Elapsed minutes are counted from the first order's CreationTime and
                    // truncated to an int. For example, an order created at 10:05 and read at
                    // 10:47 gives 42 and the text "42分".
                    var time = (int)(date - item.Orders?.FirstOrDefault()?.CreationTime)?.TotalMinutes;
                    item.OpenDate = string.Format("{0}分", time);
                    // When the setting value is "1", the minutes text is replaced by the clock
                    // time the order was opened. In the example above the text becomes "10:05".
                    if (systemSetting?.Value == "1")
                    {
                        item.OpenDate = string.Format("{0:HH:mm}", item.Orders?.FirstOrDefault()?.CreationTime);
                    }

                    // 处理会员为空值的问题
                    foreach (var orderDto in item.Orders)
                    {
                        // Turns Guid.Empty member ids into null, so clients see a single "no
                        // member" value.
                        orderDto.MemberId = orderDto.MemberId == null || orderDto.MemberId == Guid.Empty ? null : orderDto.MemberId;
                    }

                    // 最新的一单，自动计算订单金额
                    item.Orders = item.Orders.OrderByDescending(x => x.CreationTime).Take(1).ToList();
                    // By this point item.Orders holds only the newest order, so only that order's
                    // dishes are mapped.
                    var orderDishesDtos = MapperUtil.GetMapper().Map<List<OrderDishes>, List<OrderDishesDto>>(orderDishesList.Where(x => item.Orders.Select(c => c.Id).Contains(x.OrderId)).ToList());

                    // Returned and given dishes are left out of the bill. For example, dishes
                    // priced 30, 20 (returned) and 15 (given) give a BillAmount of 30.
                    item.BillAmount = orderDishesDtos.Where(x => !x.IsReturn && !x.IsGive).Sum(x => x.CalculatedPrice);
                    // 修复台桌状态，先的服务端断单了，app未被通知到
                    if (item.Status == DiningTableStatus.Settlement && !item.Orders.Any())
                    {
                        // busines 发现这个桌位 存在状态不一致 的问题 所以需要提前修复
                        item.Status = DiningTableStatus.TableIdle;
                    }
                }

                // 修复台桌状态，先的服务端断单了，app未被通知到
                if (!item.Orders.Any() && item.Status == DiningTableStatus.Settlement)
                {
                    // busines 发现这个桌位 存在状态不一致 的问题 所以需要提前修复
                    item.Status = DiningTableStatus.TableIdle;
                }

                // 修复台桌状态，先的服务端断单了，app未被通知到
                if (!item.Orders.Any() && item.Status == DiningTableStatus.TableOccupancy)
                {
                    // busines 发现这个桌位 存在状态不一致 的问题 所以需要提前修复
                    item.Status = DiningTableStatus.TableIdle;
                }

                // Idle tables show no timer. This includes tables just reset to idle because they
                // had no orders.
                if (item.Status == DiningTableStatus.TableIdle)
                {
                    item.OpenDate = string.Empty;
                }

            }

            return dtos;
        }
        /// <summary>
        /// 获取列表
        /// </summary>
        /// <returns></returns>
        public async Task<List<DiningTableDto>> GetListAsync()
        {
            var list = await _repository.GetListAsync();
            // Tables whose DiningTableType is -1 are dropped before mapping. Unlike the filtered
            // overload, this one loads no dishes, reads no setting and does no status changes. It
            // sets only the minutes text and the member normalization.
            var dtos = MapperUtil.GetMapper().Map<List<DiningTable>, List<DiningTableDto>>(list.Where(x => x.DiningTableType != -1).ToList());

            // 计算一下当前订单 时间 提供计时器使用
            var date = DateTime.Now;
            foreach (var item in dtos)
            {
                if (item.Orders.Any())
                {
                    var time = (int)(date - item.Orders?.FirstOrDefault()?.CreationTime)?.TotalMinutes;
                    item.OpenDate = string.Format("{0}分", time);
                    // 处理会员为空值的问题
                    foreach (var orderDto in item.Orders)
                    {
                        orderDto.MemberId = orderDto.MemberId == null || orderDto.MemberId == Guid.Empty ? null : orderDto.MemberId;
                    }
                }
            }
            return dtos;
        }

        /// <summary>
        /// 获取区域
        /// </summary>
        /// <returns></returns>
        public async Task<List<DiningTableAreaDto>> GetAreaListAsync()
        {
            var list = await _diningTableAreaRepository.GetListAsync();
            // Leaves out any area whose Id equals its TenantId and sorts the rest by Sort.
            return MapperUtil.GetMapper().Map<List<DiningTableArea>, List<DiningTableAreaDto>>(list.Where(x => x.Id != x.TenantId)
                .OrderBy(x => x.Sort).ToList());
        }

        /// <summary>
        /// Same as GetAreaListAsync but without the Id/TenantId filter, so every area is returned,
        /// sorted by Sort.
        /// </summary>
        public async Task<List<DiningTableAreaDto>> GetAreaListV1Async()
        {
            var list = await _diningTableAreaRepository.GetListAsync();
            return MapperUtil.GetMapper().Map<List<DiningTableArea>, List<DiningTableAreaDto>>(list
                .OrderBy(x => x.Sort).ToList());
        }
        /// <summary>
        /// 桌台状态改变
        /// </summary>
        /// <param name="diningTableId"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public async Task<bool> SetTableStatusAsync(Guid diningTableId, DiningTableStatus status)
        {
            // Loads the table, overwrites its status and modification time, clears IsSync, and
            // saves. The repository's update result is returned.
            var diningTable = await _repository.GetFirstAsync(x => x.Id == diningTableId);
            diningTable.Status = status;
            diningTable.LastModificationTime = DateTime.Now;
            diningTable.IsSync = false;
            return await _repository.UpdateAsync(diningTable);
        }

        /// <summary>
        /// 合并桌台：订单的菜品并入目标餐台的未结订单，原订单作废
        /// </summary>
        public async Task<bool> MergeTableAsync(string orderNo, Guid toDiningTableId)
        {
            var order = await _orderInfoRepository.GetInfoById(orderNo);
            // The target is an order that is still Ordering on the destination table, other than
            // the source order itself.
            var toOrder = await _orderInfoRepository.GetFirstAsync(x => x.DiningTableId == toDiningTableId && x.Status == OrderStatus.Ordering && x.OrderNo != orderNo);
            // A null source order also fails this check, because order?.Status is then null and so
            // not Ordering. A CustomException is thrown when the source is not Ordering or the
            // target table has no open order.
            if (order?.Status != OrderStatus.Ordering || toOrder == null) throw new CustomException("状态不正确");
            // Every dish is moved onto the target order and flagged unsynced. The dishes are saved
            // before the source order is cancelled.
            foreach (var item in order.Dishes)
            {
                item.OrderId = toOrder.Id;
                item.IsSync = false;
            }

            await _orderDishesRepository.UpdateRangeAsync(order.Dishes);
            order.Status = OrderStatus.Cancelled;
            order.CancelDate = DateTime.Now;
            // The order keeps its own DiningTableId, so that table is passed as the old table.
            // Because the order is now Cancelled, it no longer counts as an open order there when
            // MoveOrderAsync checks that table.
            return await MoveOrderAsync(order, order.DiningTableId.Value, toDiningTableId);
        }

        /// <summary>
        /// 添加拼桌：订单移到目标餐台，与台上的订单同桌
        /// </summary>
        public async Task<bool> JointTableAsync(string orderNo, Guid toDiningTableId)
        {
            var order = await _orderInfoRepository.GetInfoById(orderNo);
            // The target table only has to exist. Orders already open on it are left as they are,
            // so several orders can share the table.
            if (order?.Status != OrderStatus.Ordering || !await _repository.IsAnyAsync(x => x.Id == toDiningTableId)) throw new CustomException("状态不正确");
            // The old table id is captured before DiningTableId is reassigned, so MoveOrderAsync
            // can still check the table the order left.
            var oldTableId = order.DiningTableId.Value;
            order.DiningTableId = toDiningTableId;
            return await MoveOrderAsync(order, oldTableId, toDiningTableId);
        }

        /// <summary>
        /// 保存订单；原餐台没有未结订单时置空闲，目标餐台置为已下单
        /// </summary>
        private async Task<bool> MoveOrderAsync(OrderInfo order, Guid oldTableId, Guid toDiningTableId)
        {
            order.IsSync = false;
            // The order is saved first, so the check below sees its new table or cancelled status.
            var result = await _orderInfoRepository.UpdateAsync(order);
            // The old table becomes idle only when no Ordering order remains on it after the move.
            if (!await _orderInfoRepository.IsAnyAsync(x => x.DiningTableId == oldTableId && x.Status == OrderStatus.Ordering))
            {
                await SetTableStatusAsync(oldTableId, DiningTableStatus.TableIdle);
            }

            // Thanks to the && short-circuit, the target table is set to TableFrozen only if the
            // order update returned true. The result is true only if both writes succeed.
            return result && await SetTableStatusAsync(toDiningTableId, DiningTableStatus.TableFrozen);
        }

        /// <summary>
        /// 获取台桌详细信息
        /// </summary>
        /// <param name="diningTableId"></param>
        /// <returns></returns>
        public async Task<DiningTableDto> GetInfoAsync(Guid diningTableId)
        {
            var diningTable = await _repository.GetFirstAsync(x => x.Id == diningTableId);
            return MapperUtil.GetMapper().Map<DiningTable, DiningTableDto>(diningTable);
        }

        /// <summary>
        /// 获取当前桌台状态
        /// </summary>
        /// <param name="diningTableId"></param>
        /// <returns></returns>
        public async Task<DiningTableStatus> GetDiningTableStatus(Guid diningTableId)
        {
            // Reads the single matching table and returns only its Status.
            return (await _repository.GetSingleAsync(x => x.Id == diningTableId)).Status;
        }

        /// <summary>
        /// 同步桌台
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<bool> SyncTableAsync(DiningTableSyncDto dto)
        {
            // 存在更新
            var newDiningTable = MapperUtil.GetMapper().Map<DiningTableSyncDto, DiningTable>(dto);
            // The mapped Id decides between update and insert.
            var diningTable = await _repository.GetFirstAsync(x => x.Id == newDiningTable.Id);
            // An existing table keeps its current Status and CreationTime. Only the descriptive
            // fields, area, type, tenant and modification time are copied.
            if (diningTable != null)
            {
                diningTable.NumberDine = newDiningTable.NumberDine;
                diningTable.DiningTableAreaId = newDiningTable.DiningTableAreaId;
                diningTable.DiningTableAreaName = newDiningTable.DiningTableAreaName;
                diningTable.DiningTableType = newDiningTable.DiningTableType;
                diningTable.MnemonicCode = newDiningTable.MnemonicCode;
                diningTable.Name = newDiningTable.Name;
                diningTable.LastModificationTime = DateTime.Now;
                diningTable.TenantId = newDiningTable.TenantId;
                return await _repository.UpdateAsync(diningTable);
            }
            // 不存在新增
            else
            {
                // New tables always start idle, whatever status the incoming DTO holds.
                newDiningTable.Status = DiningTableStatus.TableIdle;
                newDiningTable.CreationTime = DateTime.Now;
                return await _repository.InsertAsync(newDiningTable);
            }
        }
        /// <summary>
        /// 创建台桌
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<bool> CreateTableAsync(DiningTableCreateDto dto)
        {
            // 存在更新
            var newDiningTable = MapperUtil.GetMapper().Map<DiningTableCreateDto, DiningTable>(dto);
            // This is the same upsert as SyncTableAsync, except that DiningTableAreaName is not
            // copied on update.
            var diningTable = await _repository.GetFirstAsync(x => x.Id == newDiningTable.Id);
            if (diningTable != null)
            {
                diningTable.NumberDine = newDiningTable.NumberDine;
                diningTable.DiningTableAreaId = newDiningTable.DiningTableAreaId;
                diningTable.DiningTableType = newDiningTable.DiningTableType;
                diningTable.MnemonicCode = newDiningTable.MnemonicCode;
                diningTable.Name = newDiningTable.Name;
                diningTable.LastModificationTime = DateTime.Now;
                diningTable.TenantId = newDiningTable.TenantId;
                return await _repository.UpdateAsync(diningTable);
            }
            // 不存在新增
            else
            {
                // New tables start idle with the current time as CreationTime.
                newDiningTable.Status = DiningTableStatus.TableIdle;
                newDiningTable.CreationTime = DateTime.Now;
                return await _repository.InsertAsync(newDiningTable);
            }
        }

        /// <summary>
        /// 删除台桌
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<bool> SyncClearTableAsync(IEnumerable<Guid> ids)
        {
            // Every stored table whose Id is not in ids is collected for deletion. An empty ids
            // therefore selects every table.
            var list = await _repository.GetListAsync();

            var deleteIds = new List<Guid>();
            foreach (var item in list)
            {
                if (!ids.Any(x => x == item.Id))
                {
                    deleteIds.Add(item.Id);
                }
            }
            // The ids are boxed into an object array for the repository's DeleteByIdsAsync. The
            // method returns true whatever the delete returns.
            await _repository.DeleteByIdsAsync(deleteIds.Select(x => (object)x).ToArray());
            return true;
        }

        /// <summary>
        /// 清除区域台桌
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<bool> SyncClearTableAreaAsync(IEnumerable<Guid> ids)
        {
            // This mirrors SyncClearTableAsync for areas: areas missing from ids are deleted, and
            // an empty ids removes every area.
            var list = await _diningTableAreaRepository.GetListAsync();

            var deleteIds = new List<Guid>();
            foreach (var item in list)
            {
                if (!ids.Any(x => x == item.Id))
                {
                    deleteIds.Add(item.Id);
                }
            }
            await _diningTableAreaRepository.DeleteByIdsAsync(deleteIds.Select(x => (object)x).ToArray());
            return true;
        }

        /// <summary>
        /// 创建区域
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<bool> SyncTableAreaAsync(DiningTableAreaDto dto)
        {
            var model = MapperUtil.GetMapper().Map<DiningTableAreaDto, DiningTableArea>(dto);
            // Inserts or updates the mapped area in one repository call and returns its result.
            return await _diningTableAreaRepository.InsertOrUpdateAsync(model);
        }

        /// <summary>
        /// 删除区域
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<bool> SyncDeleteTableAreaAsync(DiningTableAreaDto dto)
        {
            // Only dto.Id is used. The rest of the DTO is ignored.
            return await _diningTableAreaRepository.DeleteByIdAsync(dto.Id);
        }
        /// <summary>
        /// 删除台桌
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<bool> SyncDeleteTableAsync(DiningTableDto dto)
        {
            // Deletes the table by dto.Id only. Orders linked to the table are not touched here.
            return await _repository.DeleteByIdAsync(dto.Id);
        }
        #endregion
    }
}
