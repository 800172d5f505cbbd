/*
 * Serves the dish menu and applies dish data pushed from elsewhere. Reads go through the
 * repositories and are mapped to DTOs with the shared mapper. For the menu, GetListAsync lowers
 * each limited dish's count by today's non-returned order lines, sorts specifications, writes
 * counts into a shared cache and fills package contents from the full dish list. Sync methods
 * insert, update or delete dishes and classifications, and the clear methods delete every stored
 * record whose id is absent from a given set. SetCountAsync stores the limit and setting time that
 * GetListAsync later reads.
 */
using Common;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Entitys;
using Repository;
using Services.Dto;
using Services.Dto.Dishes;
using Services.Dto.DishesSaleQuantity;
using Services.Interfaces;

namespace Services
{
    public class DishesService : IDishesService
    {
        private readonly DishesRepository _repository;
        private readonly DishesClassifyRepository _dishesClassifyRepository;
        private readonly OrderDishesRepository _orderDishesRepository;

        public DishesService(
            DishesRepository repository
            , DishesClassifyRepository dishesClassifyRepository
            , OrderDishesRepository orderDishesRepository
        )
        {
            _repository = repository;
            _dishesClassifyRepository = dishesClassifyRepository;
            _orderDishesRepository = orderDishesRepository;
        }

        public async Task<List<DishesDto>> GetAllAsync()
        {
            var list = await _repository.GetListAsync();
            return MapperUtil.GetMapper().Map<List<Dishes>, List<DishesDto>>(list);
        }

        public async Task<List<DishesDto>> GetAllStatusDishesListAsync()
        {
            var list = await _repository.GetAllStatusDishesListAsync();
            return MapperUtil.GetMapper().Map<List<Dishes>, List<DishesDto>>(list);
        }

        /// <summary>
        /// Builds the menu listing. When no classification filter is given, each dish gets its
        /// classification's sort value so the final ordering groups dishes by classification; a
        /// dish whose classification is not found gets 0 and sorts first.
        /// </summary>
        public async Task<List<DishesDto>> GetListAsync(string keyword, Guid? classifyId, Guid? memberId)
        {
            var classifyList = await _dishesClassifyRepository.GetListAsync();

            var list = await _repository.GetListAsync(keyword, classifyId);
            var mapList = MapperUtil.GetMapper().Map<List<Dishes>, List<DishesDto>>(list);

            // Loads today's order lines that are not returned and belong to the dishes just
            // loaded; these are the only orders that can count against a sale limit.
            var todayOrderDishes = await _orderDishesRepository.AsQueryable()
                    .Where(x => x.CreationTime.Date == DateTime.Now.Date)
                    .Where(x => !x.IsReturn)
                    .Where(x => list.Select(r => r.Id).Contains(x.DishesId))
                    .ToListAsync()
                ;

            foreach (var item in mapList)
            {
                if (classifyId == null)
                {
                    item.DishesClassifySort = classifyList.FirstOrDefault(x => x.Id == item.DishesClassifyId)?.Sort ?? 0;
                }

                // 每日沽清（是否售空）
                if (item.IsSaleQuantityControl)
                {
                    // 沽清时间之后的订单 数量相减
                    var decrNum = todayOrderDishes
                        .Where(x => x.CreationTime >= item.SaleQuantityControlSettingDate)
                        .Count(x => x.DishesId == item.Id);
                    // Each matching order line lowers the count by one, whatever quantity it
                    // carries, and only lines created at or after the limit's setting time count.
                    // Example: limit 20 set at 10:00, four lines today of which three are after
                    // 10:00, so the count becomes 17.
                    item.Count = item.Count - decrNum;
                }
                else
                {
                    // Dishes without a sale limit report a fixed count of 1000.
                    item.Count = 1000;
                }

                // 规格排序
                item.Specifications =
                    item.Specifications.OrderBy(x => x.BasicPrice).ToList();

                // 会员价最低
                if (memberId != null)
                {
                    // 最低价
                    item.StartPrice = item.Specifications.Min(x => x.MemberPrice);
                    // 会员价排序
                    item.Specifications =
                        item.Specifications.OrderBy(x => x.MemberPrice).ToList();
                }

                // Overwrites the shared per-dish count entry on every listing, so the cache holds
                // the counts from the most recent call.
                YtCache<int>.DishesCountCache[item.Id] = item.Count;
                item.Labels = new string[] { };

                // Empty processing and practice collections are replaced with new empty lists.
                if (!item.DishesProcessing.Any())
                    item.DishesProcessing = new List<DishesProcessingDto>();
                if (!item.DishesPractices.Any())
                    item.DishesPractices = new List<DishesPracticeDto>();
            }

            // Loads every dish, not just the filtered ones, so a package can resolve member dishes
            // that the keyword or classification filter excluded.
            var allDishesList = await GetAllAsync();

            // Runs after the loop above, so package parents already carry adjusted counts. Member
            // details come from allDishesList, whose counts and specification order have not been
            // adjusted.
            MapPackageDishesList(list: mapList, allDishesList: allDishesList);

            return mapList
                // 菜品分类排序
                .OrderBy(x => x.DishesClassifySort)
                // 菜品排序
                .ThenBy(x => x.Sort)
                .ToList();
        }


        /// <summary>
        /// For each package dish, sets PackageId to its own id and overwrites every group entry
        /// with details from the matching dish in allDishesList. Entries whose dish id has no match
        /// are skipped and keep their existing values.
        /// </summary>
        private static void MapPackageDishesList(List<DishesDto> list, List<DishesDto> allDishesList)
        {

            foreach (var dishesDto in list)
            {
                if (dishesDto.IsPackage)
                {
                    // 补充一些信息
                    dishesDto.PackageId = dishesDto.Id;

                    foreach (var item in dishesDto.Package)
                    {
                        foreach (var packageDishesDto in item.DishesList)
                        {
                            // A linear search per entry, so the cost grows with entries times all
                            // dishes.
                            var d = allDishesList.FirstOrDefault(x => x.Id == packageDishesDto.DishesId);
                            if (d == null)
                            {
                                continue;
                            }
                            packageDishesDto.Id = d.Id;
                            packageDishesDto.Name = d.Name;
                            packageDishesDto.MnemonicCode = d.MnemonicCode;
                            packageDishesDto.StartPrice = d.StartPrice;
                            packageDishesDto.Detail = d.Detail;
                            packageDishesDto.DishesUnit = d.DishesUnit;
                            packageDishesDto.DishesClassifyId = d.DishesClassifyId;
                            packageDishesDto.Labels = d.Labels;
                            // Number takes the entry's own Count, which is the quantity of that
                            // dish inside the package.
                            packageDishesDto.Number = packageDishesDto.Count;

                            packageDishesDto.IsSaleQuantityControl = d.IsSaleQuantityControl;
                            packageDishesDto.Minimum = d.Minimum;
                            packageDishesDto.ProgressiveNum = d.ProgressiveNum;

                            // 一些值需要重置
                            packageDishesDto.Specifications = d.Specifications.Where(x => x.Id == packageDishesDto.DishesSpecificationId).Select(x =>
                                new DishesSpecificationDto()
                                {
                                    // 重置为0
                                    BasicPrice = 0,
                                    Cost = x.Cost,
                                    Id = x.Id,
                                    // 重置为0
                                    MemberPrice = 0,
                                    Name = x.Name,
                                }
                            ).ToList();
                            // The first practice in source order has its variation price set to 0
                            // before sorting by price. Example: prices 5, 0, 3 become 0, 0, 3.
                            packageDishesDto.DishesPractices = d.DishesPractices
                                .Select((x, i) => new DishesPracticeDto()
                                {
                                    Name = x.Name,
                                    GroupName = x.GroupName,
                                    DishesPracticeGroup = x.DishesPracticeGroup,
                                    Id = x.Id,
                                    VariationPrice = i == 0 ? 0m : x.VariationPrice,
                                    VariationType = x.VariationType,
                                })
                                .OrderBy(x => x.VariationPrice).ToList();

                            // Assigns the same list instance as the source dish, so changes
                            // through either DTO are seen by both.
                            packageDishesDto.DishesProcessing = d.DishesProcessing;

                            packageDishesDto.SaleQuantityControlSettingDate = d.SaleQuantityControlSettingDate;
                            packageDishesDto.PackageId = dishesDto.Id;
                            // Stays null when the selected specification id is not among the
                            // dish's specifications.
                            packageDishesDto.DishesSpecificationName = d.Specifications
                                        .FirstOrDefault(x => x.Id == packageDishesDto.DishesSpecificationId)
                                        ?.Name
                                ;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fetches only the given dish ids and sorts their specifications by basic price. Unlike
        /// the menu listing, counts are not adjusted and packages are not expanded.
        /// </summary>
        public async Task<List<DishesDto>> GetListAsync(List<Guid> dishes)
        {
            var list = await _repository.GetListAsync(x => dishes.Contains(x.Id));
            var res = MapperUtil.GetMapper().Map<List<Dishes>, List<DishesDto>>(list);
            foreach (var item in res)
            {
                // 规格排序
                item.Specifications =
                    item.Specifications.OrderBy(x => x.BasicPrice).ToList();
            }
            return res;
        }

        /// <summary>
        /// Returns the classifications whose ids are in the list; a null entry in the list matches
        /// no classification.
        /// </summary>
        public async Task<List<DishesClassifyDto>> GetDishesClassifyByIdsAsync(List<Guid?> ids)
        {
            var list = await _dishesClassifyRepository.GetListAsync(x => ids.Contains(x.Id));
            return MapperUtil.GetMapper().Map<List<DishesClassify>, List<DishesClassifyDto>>(list).ToList();
        }

        /// <summary>
        /// Returns all classifications ordered by their sort value.
        /// </summary>
        public async Task<List<DishesClassifyDto>> GetDishesClassifyAsync()
        {
            var list = await _dishesClassifyRepository.GetListAsync();
            var mapList = MapperUtil.GetMapper().Map<List<DishesClassify>, List<DishesClassifyDto>>(list);
            return mapList.OrderBy(x => x.Sort).ToList();
        }


        /// <summary>
        /// Copies the group names into the group fields before mapping, so the mapped entity
        /// carries them. Detail is fixed to "{}", the start price becomes the lowest basic price
        /// among the synced specifications, and a missing unit defaults to "份". The repository then
        /// inserts or updates the dish.
        /// </summary>
        public async Task<bool> SyncDishesAsync(DishesSyncDto dto)
        {
            foreach (var item in dto.DishesProcessingRelation)
            {
                item.DishesProcessingGroup = item.DishesProcessingGroupName;
            }
            foreach (var item in dto.DishesPracticeRelation)
            {
                item.DishesPracticeGroup = item.GroupName;
            }
            var entity = MapperUtil.GetMapper().Map<DishesSyncDto, Dishes>(dto);
            entity.Detail = "{}";
            entity.StartPrice = dto.DishesSpecification.Min(x => x.BasicPrice);
            entity.DishesUnit = dto.DishesUnit ?? "份";

            return await _repository.InsertOrUpdateAsync(entity);
        }

        /// <summary>
        /// Deletes the single dish whose id is on the DTO; the other fields are not used.
        /// </summary>
        public async Task<bool> SyncDeleteDishesAsync(DishesSyncDto dto)
        {
            return await _repository.DeleteByIdAsync(dto.Id);
        }

        public async Task<bool> SyncDishesClassifyAsync(DishesClassifyDto dto)
        {
            var entity = MapperUtil.GetMapper().Map<DishesClassifyDto, DishesClassify>(dto);
            return await _dishesClassifyRepository.InsertOrUpdateAsync(entity);
        }

        /// <summary>
        /// Each Guid is boxed to object because the repository's delete takes an object array of
        /// keys.
        /// </summary>
        public async Task<bool> SyncDeleteDishesAsync(List<Guid> ids)
        {
            return await _repository.DeleteByIdsAsync(ids.Select(x => (object)x).ToArray());
        }

        public async Task<bool> SyncDeleteDishesClassifyAsync(List<Guid> ids)
        {
            return await _dishesClassifyRepository.DeleteByIdsAsync(ids.Select(x => (object)x).ToArray());
        }

        /// <summary>
        /// Returns false when the dish does not exist. Otherwise it stores the new count, turns the
        /// sale limit on and records the current time, which GetListAsync uses as the point after
        /// which orders reduce the count.
        /// </summary>
        public async Task<bool> SetCountAsync(SettingDishesSaleQuantityDto dto)
        {
            var entity = await _repository.GetSingleAsync(x => x.Id == dto.DishesId);
            if (entity == null)
            {
                return false;
            }
            entity.Count = dto.Count;
            entity.IsSaleQuantityControl = true;
            entity.SaleQuantityControlSettingDate = DateTime.Now;
            return await _repository.UpdateAsync(entity);
        }

        /// <summary>
        /// Turns the limit off and zeroes the count; the earlier setting time is kept but ignored
        /// while the limit is off.
        /// </summary>
        public async Task<bool> CancelInventorySettingAsync(Guid dishesId)
        {
            var entity = await _repository.GetSingleAsync(x => x.Id == dishesId);
            if (entity == null)
            {
                return false;
            }
            entity.Count = 0;
            entity.IsSaleQuantityControl = false;
            return await _repository.UpdateAsync(entity);
        }


        /// <summary>
        /// 数据同步清空
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<bool> SyncClearDishesAsync(IEnumerable<Guid> ids)
        {
            // Loads every stored dish and collects those whose id is not in the supplied set.
            // Example: stored A, B and C with ids {A, C} deletes B, and an empty set deletes every
            // dish. The set is searched once per stored dish, and the result is true whatever the
            // delete returns.
            var list = await _repository.GetListAsync();

            var syncClearList = new List<Guid>();

            foreach (var item in list)
            {
                if (!ids.Any(x => x == item.Id))
                {
                    syncClearList.Add(item.Id);
                }
            }

            await SyncDeleteDishesAsync(syncClearList);
            return true;
        }

        /// <summary>
        /// 数据同步清空
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<bool> SyncClearDishesClassifyAsync(IEnumerable<Guid> ids)
        {
            // Same approach for classifications: any stored classification missing from the
            // supplied ids is deleted, and the method returns true.
            var list = await _dishesClassifyRepository.GetListAsync();

            var syncClearList = new List<Guid>();

            foreach (var item in list)
            {
                if (!ids.Any(x => x == item.Id))
                {
                    syncClearList.Add(item.Id);
                }
            }

            await SyncDeleteDishesClassifyAsync(syncClearList);
            return true;
        }
    }
}
