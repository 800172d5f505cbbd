/*
 * Drives the dining table, dish, sale quantity, unit, settings and reservation services as the app
 * resolves them, one fresh provider per test from AppServices.SignedIn(). Tests put orders and
 * dish rows straight into the repositories through OrderAsync and Row, then check what the
 * services read back. They also check what the services write, through the repositories. Dish
 * builds the sync DTO that SyncDishesAsync takes. YtSession and YtCache are static, so the
 * assembly-wide switch that turns off test parallelization in StandIns keeps tests from reading
 * each other's values.
 */
using Common;
using Common.Enums;
using Entitys;
using Microsoft.Extensions.DependencyInjection;
using Repository;
using Repositorys;
using Services;
using Services.Dto.CustomDict;
using Services.Dto.DiningTable;
using Services.Dto.Dishes;
using Services.Dto.DishesSaleQuantity;
using Services.Dto.DishesUnit;
using Services.Dto.Reserve;
using Services.Dto.SecondScreenSetting;
using Services.Dto.SystemSetting;
using Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LocalService.Tests
{
    /// <summary>
    /// Dining tables, dishes, sale quantities, units, settings and reservations through the services as App builds them.
    /// </summary>
    public class TableAndDishesServiceTests
    {
        // S4 list/filter, info, status, create
        [Fact]
        public async Task TablesAndAreasAreCreatedFilteredAndGiveTheirStatus()
        {
            var provider = AppServices.SignedIn();
            var svc = provider.GetService<IDiningTableService>();
            var tenant = YtSession<Guid>.TenantId;
            Guid hall = Guid.NewGuid(), room = Guid.NewGuid(), a1 = Guid.NewGuid(), b1 = Guid.NewGuid(), fast = Guid.NewGuid();
            await svc.SyncTableAreaAsync(new DiningTableAreaDto { Id = hall, Name = "大厅", Sort = 2, TenantId = tenant });
            // This area's id is the tenant id itself, and the table created on it with
            // DiningTableType -1 is the fast-food table; the two asserts below expect only
            // GetAreaListV1Async to include this area, first because of Sort 0.
            await svc.SyncTableAreaAsync(new DiningTableAreaDto { Id = tenant, Name = "快餐", Sort = 0, TenantId = tenant });
            await svc.SyncTableAreaAsync(new DiningTableAreaDto { Id = room, Name = "包间", Sort = 1, TenantId = tenant });
            Assert.Equal(new[] { "包间", "大厅" }, (await svc.GetAreaListAsync()).Select(x => x.Name));
            Assert.Equal(new[] { "快餐", "包间", "大厅" }, (await svc.GetAreaListV1Async()).Select(x => x.Name));

            // CreateTableAsync upserts by Id: four calls on three ids leave three rows, and b1's
            // second call moves it from hall to room and renames it B2.
            Assert.True(await svc.CreateTableAsync(new DiningTableCreateDto { Id = a1, Name = "A1", DiningTableAreaId = hall }));
            await svc.CreateTableAsync(new DiningTableCreateDto { Id = b1, Name = "B1", DiningTableAreaId = hall });
            await svc.CreateTableAsync(new DiningTableCreateDto { Id = fast, Name = "快餐1", DiningTableAreaId = tenant, DiningTableType = -1 });
            // the same id again updates in place
            Assert.True(await svc.CreateTableAsync(new DiningTableCreateDto { Id = b1, Name = "B2", DiningTableAreaId = room }));
            Assert.Equal(3, (await provider.GetService<DiningTableRepository>().GetListAsync()).Count);
            // The "is var b" pattern binds the result to a name inside the expression, so name,
            // area and status are compared as one tuple; a new table reads as TableIdle.
            Assert.Equal(("B2", room, DiningTableStatus.TableIdle), await svc.GetInfoAsync(b1) is var b ? (b.Name, b.DiningTableAreaId, b.Status) : default);

            Assert.True(await svc.SetTableStatusAsync(a1, DiningTableStatus.TableFrozen));
            Assert.Equal(DiningTableStatus.TableFrozen, await svc.GetDiningTableStatus(a1));
            // The test expects a status change through the service to leave the row marked not
            // synced.
            Assert.False((await provider.GetService<DiningTableRepository>().GetFirstAsync(x => x.Id == a1)).IsSync);

            // Arguments are keyword, status, area id and table id; default status and null ids add
            // no filter, so each call here narrows by exactly one of them.
            Assert.Equal(new[] { "B2" }, (await svc.GetListAsync("B", default, null, null)).Select(x => x.Name));
            Assert.Equal(new[] { "A1" }, (await svc.GetListAsync(null, default, hall, null)).Select(x => x.Name));
            Assert.Equal(new[] { "A1" }, (await svc.GetListAsync(null, DiningTableStatus.TableFrozen, null, null)).Select(x => x.Name));
            Assert.Equal(new[] { "快餐1" }, (await svc.GetListAsync(null, default, null, fast)).Select(x => x.Name));
            // the plain list hides fast-food tables
            Assert.Equal(new[] { "A1", "B2" }, (await svc.GetListAsync()).Select(x => x.Name).OrderBy(x => x));
            // the keyword matches the mnemonic code as text containing it
            await svc.SyncTableAsync(new DiningTableSyncDto { Id = Guid.NewGuid(), Name = "C1", MnemonicCode = 23 });
            // MnemonicCode 23 is matched as text, so the keyword "3" finds C1 and none of the
            // tables without that digit.
            Assert.Equal(new[] { "C1" }, (await svc.GetListAsync("3", default, null, null)).Select(x => x.Name));
        }

        // S4 list: bill of the newest order, timer text, diners, status repair; S31 TableTimePresentationRules
        [Fact]
        public async Task TableListShowsTheNewestOrdersBillAndTimerAndRepairsAStaleStatus()
        {
            var provider = AppServices.SignedIn();
            var svc = provider.GetService<IDiningTableService>();
            Guid t = Guid.NewGuid(), stale = Guid.NewGuid();
            await svc.SyncTableAsync(new DiningTableSyncDto { Id = t, Name = "A1" });
            await svc.SyncTableAsync(new DiningTableSyncDto { Id = stale, Name = "A2" });
            await svc.SetTableStatusAsync(t, DiningTableStatus.TableFrozen);
            await svc.SetTableStatusAsync(stale, DiningTableStatus.TableOccupancy);
            // The earlier order opened 95 minutes ago; the timer text below is taken from this
            // time, not from the newest order.
            var opened = DateTime.Now.AddMinutes(-95);
            await OrderAsync(provider, t, "O1", opened, 2, 100m);
            var newest = await OrderAsync(provider, t, "O2", DateTime.Now.AddMinutes(-5), 3, 30m);
            // The newest order now holds 30 normal, 20 returned and 10 given, and its expected
            // bill is 30, so returned and given rows add nothing.
            await provider.GetService<OrderDishesRepository>().InsertRangeAsync(new List<OrderDishes> { Row(newest, 20m, isReturn: true), Row(newest, 10m, isGive: true) });

            var list = await svc.GetListAsync(null, default, null, null);
            var table = list.Single(x => x.Id == t);
            // Only the newest order is listed, yet the timer reads "95分" from the first opening
            // and the diners read "2/3" from the two orders opened for 2 and 3.
            Assert.Equal(("95分", 30m, "2/3", newest), (table.OpenDate, table.BillAmount, table.ActualNumberDiners, Assert.Single(table.Orders).Id));
            // A2 was set to occupied but has no order; the list reports it idle with an empty
            // timer.
            Assert.Equal((DiningTableStatus.TableIdle, ""), list.Single(x => x.Id == stale) is var s ? (s.Status, s.OpenDate) : default);

            // With TableTimePresentationRules set to "1" the timer shows the first opening as
            // clock time (HH:mm) instead of minutes.
            await provider.GetService<ISystemSettingService>().SaveOrUpdateAsync(new SystemSettingDto { Key = "TableTimePresentationRules", Value = "1" });
            Assert.Equal(opened.ToString("HH:mm"), (await svc.GetListAsync(null, default, null, t)).Single().OpenDate);
        }

        // S5 table and area sync: save, delete, clear
        [Fact]
        public async Task CloudSyncSavesDeletesAndClearsTablesAndAreas()
        {
            var provider = AppServices.SignedIn();
            var svc = provider.GetService<IDiningTableService>();
            var tables = provider.GetService<DiningTableRepository>();
            var areas = provider.GetService<DiningTableAreaRepository>();
            Guid t1 = Guid.NewGuid(), t2 = Guid.NewGuid(), t3 = Guid.NewGuid(), a1 = Guid.NewGuid(), a2 = Guid.NewGuid(), a3 = Guid.NewGuid();
            foreach (var id in new[] { t1, t2, t3 })
            {
                // SyncTableAsync inserts each new id, and a new table starts idle, which the t2
                // check below relies on.
                Assert.True(await svc.SyncTableAsync(new DiningTableSyncDto { Id = id, Name = "T", NumberDine = 4, DiningTableAreaId = a1 }));
            }
            await svc.SetTableStatusAsync(t1, DiningTableStatus.TableFrozen);
            // an update keeps the table's status
            Assert.True(await svc.SyncTableAsync(new DiningTableSyncDto { Id = t1, Name = "A1", NumberDine = 6, DiningTableAreaId = a2, DiningTableAreaName = "包间" }));
            var row = await tables.GetFirstAsync(x => x.Id == t1);
            Assert.Equal(("A1", 6, a2, "包间", DiningTableStatus.TableFrozen), (row.Name, row.NumberDine, row.DiningTableAreaId, row.DiningTableAreaName, row.Status));
            Assert.Equal(DiningTableStatus.TableIdle, (await tables.GetFirstAsync(x => x.Id == t2)).Status);

            Assert.True(await svc.SyncDeleteTableAsync(new DiningTableDto { Id = t2 }));
            Assert.Equal(new[] { t1, t3 }.OrderBy(x => x), (await tables.GetListAsync()).Select(x => x.Id).OrderBy(x => x));
            // clear keeps only the tables the cloud still has
            Assert.True(await svc.SyncClearTableAsync(new[] { t3 }));
            Assert.Equal(t3, Assert.Single(await tables.GetListAsync()).Id);

            foreach (var id in new[] { a1, a2, a3 })
            {
                Assert.True(await svc.SyncTableAreaAsync(new DiningTableAreaDto { Id = id, Name = "区", Sort = 1 }));
            }
            // Syncing a1 again overwrites name and sort in place instead of adding a fourth area.
            Assert.True(await svc.SyncTableAreaAsync(new DiningTableAreaDto { Id = a1, Name = "大厅", Sort = 3 }));
            Assert.Equal(("大厅", 3), (await areas.GetFirstAsync(x => x.Id == a1)) is var area ? (area.Name, area.Sort) : default);
            Assert.True(await svc.SyncDeleteTableAreaAsync(new DiningTableAreaDto { Id = a2 }));
            Assert.Equal(2, (await areas.GetListAsync()).Count);
            // After a2 is deleted, clear with only a1 removes a3, leaving a single area.
            Assert.True(await svc.SyncClearTableAreaAsync(new[] { a1 }));
            Assert.Equal(a1, Assert.Single(await areas.GetListAsync()).Id);
        }

        // S6 merge tables, joint table
        [Fact]
        public async Task MergeMovesTheDishesToTheTargetOrderAndJointMovesTheOrder()
        {
            var provider = AppServices.SignedIn();
            var svc = provider.GetService<IDiningTableService>();
            var orders = provider.GetService<OrderInfoRepository>();
            Guid t1 = Guid.NewGuid(), t2 = Guid.NewGuid(), t3 = Guid.NewGuid();
            foreach (var id in new[] { t1, t2, t3 })
            {
                await svc.SyncTableAsync(new DiningTableSyncDto { Id = id, Name = "T" });
                await svc.SetTableStatusAsync(id, DiningTableStatus.TableFrozen);
            }
            // Order A on t1 has dishes 30 and 20, B on t2 has 10, C on t3 has 5; the asserts below
            // trace these prices.
            var a = await OrderAsync(provider, t1, "A", DateTime.Now, 2, 30m, 20m);
            var b = await OrderAsync(provider, t2, "B", DateTime.Now, 2, 10m);
            var c = await OrderAsync(provider, t3, "C", DateTime.Now, 2, 5m);

            // no open order on the target, or the order merged onto itself
            await Assert.ThrowsAsync<CustomException>(() => svc.MergeTableAsync("A", Guid.NewGuid()));
            await Assert.ThrowsAsync<CustomException>(() => svc.MergeTableAsync("A", t1));

            // Merge moves A's dishes into B (10 + 20 + 30), cancels A with a cancel date and no
            // rows left, frees t1 and leaves t2 frozen.
            Assert.True(await svc.MergeTableAsync("A", t2));
            Assert.Equal(new[] { 10m, 20m, 30m }, (await orders.GetInfoById("B")).Dishes.Select(x => x.DishesPrice).OrderBy(x => x));
            var merged = await orders.GetInfoById("A");
            Assert.Equal((OrderStatus.Cancelled, true, 0), (merged.Status, merged.CancelDate != null, merged.Dishes.Count));
            Assert.Equal((DiningTableStatus.TableIdle, DiningTableStatus.TableFrozen), (await svc.GetDiningTableStatus(t1), await svc.GetDiningTableStatus(t2)));

            // Joint keeps C as its own order but moves it to t2, so t2 has two Ordering orders (B
            // and C) and t3 turns idle.
            Assert.True(await svc.JointTableAsync("C", t2));
            Assert.Equal(new[] { b, c }.OrderBy(x => x), (await orders.GetListAsync(x => x.DiningTableId == t2 && x.Status == OrderStatus.Ordering)).Select(x => x.Id).OrderBy(x => x));
            Assert.Equal(DiningTableStatus.TableIdle, await svc.GetDiningTableStatus(t3));
            // a cancelled order, or a table that does not exist
            await Assert.ThrowsAsync<CustomException>(() => svc.JointTableAsync("A", t3));
            await Assert.ThrowsAsync<CustomException>(() => svc.JointTableAsync("B", Guid.NewGuid()));

            // after the joint, B merges into the other open order on its own table, and the moved dishes go to the cloud again
            var rows = (await orders.GetInfoById("B")).Dishes;
            // B's rows are marked synced first so the next assert can show that moving them clears
            // the flag.
            rows.ForEach(x => x.IsSync = true);
            await provider.GetService<OrderDishesRepository>().UpdateRangeAsync(rows);
            // Merging B onto its own table t2 works here because t2 holds another open order, C,
            // which receives 5, 10, 20 and 30, all marked not synced.
            Assert.True(await svc.MergeTableAsync("B", t2));
            var joint = await orders.GetInfoById("C");
            Assert.Equal(new[] { 5m, 10m, 20m, 30m }, joint.Dishes.Select(x => x.DishesPrice).OrderBy(x => x));
            Assert.All(joint.Dishes, x => Assert.False(x.IsSync));
        }

        // S7 dish list (keyword, classify, member price, sold-out counts, set meals), classifies, all statuses
        [Fact]
        public async Task DishListCountsSoldOutFillsSetMealsAndSortsByClassify()
        {
            var provider = AppServices.SignedIn();
            var svc = provider.GetService<IDishesService>();
            Guid hot = Guid.NewGuid(), cold = Guid.NewGuid(), fish = Guid.NewGuid(), cucumber = Guid.NewGuid(), set = Guid.NewGuid(), small = Guid.NewGuid(), large = Guid.NewGuid();
            await svc.SyncDishesClassifyAsync(new DishesClassifyDto { Id = hot, Name = "热菜", Sort = 2 });
            await svc.SyncDishesClassifyAsync(new DishesClassifyDto { Id = cold, Name = "凉菜", Sort = 1 });
            // Fish has sizes large (basic 30, member 18) and small (20, 19), chosen so basic and
            // member price order the sizes differently.
            await svc.SyncDishesAsync(Dish(fish, "鱼香肉丝", hot, 1, new DishesSpecificationDto { Id = large, Name = "大份", BasicPrice = 30, MemberPrice = 18 }, new DishesSpecificationDto { Id = small, Name = "小份", BasicPrice = 20, MemberPrice = 19 }));
            await svc.SyncDishesAsync(Dish(cucumber, "拍黄瓜", cold, 1, new DishesSpecificationDto { Id = Guid.NewGuid(), BasicPrice = 10, MemberPrice = 8 }));
            var package = Dish(set, "单人套餐", hot, 2, new DishesSpecificationDto { Id = Guid.NewGuid(), BasicPrice = 50, MemberPrice = 45 });
            package.IsPackage = true;
            package.MnemonicCode = 12;
            package.Package = new List<PackageGroupDto> { new PackageGroupDto { Name = "主菜", DishesList = new List<PackageDishesDto> { new PackageDishesDto { DishesId = fish, DishesSpecificationId = large, Count = 2 } } } };
            // The set meal holds two of the large fish and has mnemonic code 12 for the keyword
            // check below.
            await svc.SyncDishesAsync(package);

            // 5 on sale, then two rows ordered and one returned today
            await provider.GetService<IDishesSaleQuantityService>().SetCountAsync(new SettingDishesSaleQuantityDto { DishesId = fish, Count = 5 });
            var order = await OrderAsync(provider, null, "O1", DateTime.Now, 1);
            // With a limit of 5, two rows ordered and one returned leave 5 - 2 = 3 to sell.
            await provider.GetService<OrderDishesRepository>().InsertRangeAsync(new List<OrderDishes> { Row(order, 30m, dishesId: fish), Row(order, 30m, dishesId: fish), Row(order, 30m, dishesId: fish, isReturn: true) });

            var list = await svc.GetListAsync(null, null, null);
            // Dishes are ordered by classify sort first (cold 1 before hot 2), then by dish sort
            // within hot (fish 1 before set 2).
            Assert.Equal(new[] { "拍黄瓜", "鱼香肉丝", "单人套餐" }, list.Select(x => x.Name));
            // A dish without a sale limit shows 1000 to sell, as the cucumber does here.
            Assert.Equal((3, 1000), (list[1].Count, list[0].Count));
            // Without a member id the sizes sort by basic price: small (20) before large (30).
            Assert.Equal(new[] { small, large }, list[1].Specifications.Select(x => x.Id));
            // Listing fills the static count cache with the same 3 left for fish.
            Assert.Equal(3, YtCache<int>.DishesCountCache[fish]);
            var part = Assert.Single(Assert.Single(list[2].Package).DishesList);
            // The set meal part takes the dish name, its count as Number, the set meal's id as
            // PackageId and the chosen size's name.
            Assert.Equal(("鱼香肉丝", 2, set, "大份"), (part.Name, part.Number, part.PackageId, part.DishesSpecificationName));
            // The part's only size is the large one, with both prices 0, so the part's price is
            // not charged again inside the set meal.
            Assert.Equal((large, 0m, 0m), Assert.Single(part.Specifications) is var spec ? (spec.Id, spec.BasicPrice, spec.MemberPrice) : default);
            Assert.Equal(set, list[2].PackageId);

            Assert.Equal(new[] { "拍黄瓜" }, (await svc.GetListAsync("黄瓜", null, null)).Select(x => x.Name));
            // Only the set meal has a mnemonic code containing "1" (12), so this keyword finds it
            // alone.
            Assert.Equal(new[] { "单人套餐" }, (await svc.GetListAsync("1", null, null)).Select(x => x.Name));
            Assert.Equal(new[] { "鱼香肉丝", "单人套餐" }, (await svc.GetListAsync(null, hot, null)).Select(x => x.Name));
            // member price: the lowest member price starts, sizes sorted by member price
            var member = (await svc.GetListAsync("鱼香", null, Guid.NewGuid())).Single();
            Assert.Equal(18m, member.StartPrice);
            Assert.Equal(new[] { large, small }, member.Specifications.Select(x => x.Id));

            Assert.Equal(new[] { "凉菜", "热菜" }, (await svc.GetDishesClassifyAsync()).Select(x => x.Name));
            // The all-status list returns the three dishes synced above.
            Assert.Equal(3, (await svc.GetAllStatusDishesListAsync()).Count);
        }

        // S8 dish and classify sync: save, delete
        [Fact]
        public async Task DishSyncSavesUpdatesAndDeletesDishesAndClassifies()
        {
            var provider = AppServices.SignedIn();
            var svc = provider.GetService<IDishesService>();
            Guid id = Guid.NewGuid(), classify = Guid.NewGuid();
            // Two sizes at 30 and 22 and no id on either; the saved StartPrice is the lower basic
            // price, 22.
            var dto = Dish(id, "鱼香肉丝", classify, 1, new DishesSpecificationDto { BasicPrice = 30 }, new DishesSpecificationDto { BasicPrice = 22 });
            dto.DishesProcessingRelation.Add(new DishesProcessingDto { Name = "微辣", Price = "0", DishesProcessingGroupName = "辣度" });
            dto.DishesPracticeRelation.Add(new DishesPracticeDto { Name = "干煸", GroupName = "做法" });
            Assert.True(await svc.SyncDishesAsync(dto));
            var saved = Assert.Single(await svc.GetAllAsync());
            // An unset unit is saved as "份", and the group names of processing and practice land
            // in DishesProcessingGroup and DishesPracticeGroup.
            Assert.Equal((22m, "份", "辣度", "做法"), (saved.StartPrice, saved.DishesUnit, Assert.Single(saved.DishesProcessing).DishesProcessingGroup, Assert.Single(saved.DishesPractices).DishesPracticeGroup));
            dto.Name = "鱼香茄子";
            dto.DishesUnit = "盘";
            // Syncing the same id again updates name and unit on the one row instead of adding a
            // second.
            Assert.True(await svc.SyncDishesAsync(dto));
            Assert.Equal(("鱼香茄子", "盘"), Assert.Single(await svc.GetAllAsync()) is var d ? (d.Name, d.DishesUnit) : default);
            Assert.True(await svc.SyncDeleteDishesAsync(new List<Guid> { id }));
            Assert.Empty(await svc.GetAllAsync());

            Assert.True(await svc.SyncDishesClassifyAsync(new DishesClassifyDto { Id = classify, Name = "热菜", Sort = 1 }));
            // The same classify id updates in place, so the lookup by id finds the new name.
            Assert.True(await svc.SyncDishesClassifyAsync(new DishesClassifyDto { Id = classify, Name = "炒菜", Sort = 2 }));
            Assert.Equal("炒菜", Assert.Single(await svc.GetDishesClassifyByIdsAsync(new List<Guid?> { classify })).Name);
            Assert.True(await svc.SyncDeleteDishesClassifyAsync(new List<Guid> { classify }));
            Assert.Empty(await svc.GetDishesClassifyAsync());
        }

        // S9 daily sale quantity: set, cancel, cancel all, list
        [Fact]
        public async Task SaleQuantityCountsOrdersSinceItWasSetAndIsCancelled()
        {
            var provider = AppServices.SignedIn();
            var svc = provider.GetService<IDishesSaleQuantityService>();
            var dishes = provider.GetService<DishesRepository>();
            Guid fish = Guid.NewGuid(), rice = Guid.NewGuid();
            await provider.GetService<IDishesService>().SyncDishesAsync(Dish(fish, "鱼香肉丝", null, 1, new DishesSpecificationDto { BasicPrice = 30 }));
            await provider.GetService<IDishesService>().SyncDishesAsync(Dish(rice, "米饭", null, 2, new DishesSpecificationDto { BasicPrice = 2 }));
            var order = await OrderAsync(provider, null, "O1", DateTime.Now, 1);
            var rows = provider.GetService<OrderDishesRepository>();
            // ordered before the limit was set: not counted
            await rows.InsertAsync(Row(order, 30m, dishesId: fish, time: DateTime.Now.AddMinutes(-1)));

            Assert.True(await svc.SetCountAsync(new SettingDishesSaleQuantityDto { DishesId = fish, Count = 5 }));
            Assert.True(await svc.SetCountAsync(new SettingDishesSaleQuantityDto { DishesId = rice, Count = 9 }));
            // Setting a limit on a dish that does not exist returns false.
            Assert.False(await svc.SetCountAsync(new SettingDishesSaleQuantityDto { DishesId = Guid.NewGuid(), Count = 1 }));
            // a returned dish is not counted
            await rows.InsertRangeAsync(new List<OrderDishes> { Row(order, 30m, dishesId: fish), Row(order, 30m, dishesId: fish), Row(order, 30m, dishesId: fish, isReturn: true) });
            var list = await svc.GetListAsync();
            // Fish 5 minus two ordered rows (the returned one not counted) leaves 3; rice has no
            // orders and keeps 9.
            Assert.Equal(new[] { ("鱼香肉丝", 5, 3), ("米饭", 9, 9) }, list.OrderBy(x => x.Count).Select(x => (x.Name, x.Count, x.ResidueCount)));
            // The synchronous GetList gives the same ids and counts as GetListAsync.
            Assert.Equal(list.Select(x => (x.Id, x.ResidueCount)).OrderBy(x => x.Id), svc.GetList().Select(x => (x.Id, x.ResidueCount)).OrderBy(x => x.Id));
            // set again through the dish service: earlier orders no longer count
            Assert.True(await ((DishesService)provider.GetService<IDishesService>()).SetCountAsync(new SettingDishesSaleQuantityDto { DishesId = fish, Count = 4 }));
            Assert.Equal(4, (await svc.GetListAsync()).Single(x => x.Id == fish).ResidueCount);

            Assert.True(await svc.CancelInventorySettingAsync(rice));
            var row = await dishes.GetFirstAsync(x => x.Id == rice);
            // Cancelling clears the control flag, the count and the setting time on the dish row.
            Assert.Equal((false, 0, (DateTime?)null), (row.IsSaleQuantityControl, row.Count, row.SaleQuantityControlSettingDate));
            Assert.Equal(fish, Assert.Single(await svc.GetListAsync()).Id);

            Assert.True(await svc.CancelAllSettingAsync());
            Assert.Empty(await svc.GetListAsync());
            // After all limits are cancelled the dish list falls back to 1000 to sell.
            Assert.Equal(1000, (await provider.GetService<IDishesService>().GetListAsync("鱼香", null, null)).Single().Count);
        }

        // S10 dish units: save, list
        [Fact]
        public async Task DishUnitSaveReplacesTheUnitWithTheSameIdAndLists()
        {
            var provider = AppServices.SignedIn();
            var svc = provider.GetService<IDishesUnitService>();
            // A unit saved without an id gets a new one; the second save with that id replaces
            // name and conversion instead of adding a row.
            Assert.True(await svc.SaveOrUpdateAsync(new DishesUnitDto { Name = "斤", UnitType = 1, Conversion = 500 }));
            var id = Assert.Single(await svc.GetListAsync()).Id;
            Assert.True(await svc.SaveOrUpdateAsync(new DishesUnitDto { Id = id, Name = "公斤", UnitType = 1, Conversion = 1000 }));
            var unit = Assert.Single(await svc.GetListAsync());
            Assert.Equal((id, "公斤", 1000m), (unit.Id, unit.Name, unit.Conversion));
            // The saved unit carries the signed-in session's tenant id.
            Assert.Equal(YtSession<Guid>.TenantId, Assert.Single(await provider.GetService<DishesUnitRepository>().GetListAsync()).TenantId);
        }

        // S31 system settings, custom dictionaries, second-screen settings
        [Fact]
        public async Task SettingsAreSavedOnePerKeyOrTypeAndRead()
        {
            var provider = AppServices.SignedIn();
            var settings = provider.GetService<ISystemSettingService>();
            await settings.SaveOrUpdateAsync(new SystemSettingDto { Key = "SerialMin", Value = "1" });
            await settings.SaveOrUpdateAsync(new SystemSettingDto { Key = "SerialMax", Value = "99" });
            // Settings are keyed by Key: saving SerialMin again changes its value, leaving two
            // rows.
            Assert.True(await settings.SaveOrUpdateAsync(new SystemSettingDto { Key = "SerialMin", Value = "5" }));
            Assert.Equal(2, (await settings.GetListAsync()).Count);
            // An unknown key still yields a setting object, with Value null, so callers can read
            // Value without a null check.
            Assert.Equal(("5", null), ((await settings.GetAsync("SerialMin")).Value, (await settings.GetAsync("None")).Value));

            var dicts = provider.GetService<ICustomDictService>();
            await dicts.SaveOrUpdateAsync(new CustomDictDto { Type = 1, Dict = new List<Dict> { new Dict { Name = "免辣", Value = "1" } } });
            // A dictionary of the same Type is replaced whole: the first entry is gone and the two
            // new ones keep their order.
            Assert.True(await dicts.SaveOrUpdateAsync(new CustomDictDto { Type = 1, Dict = new List<Dict> { new Dict { Name = "少盐", Value = "2" }, new Dict { Name = "免葱", Value = "3" } } }));
            Assert.Equal(new[] { "少盐", "免葱" }, Assert.Single(await dicts.GetListAsync()).Dict.Select(x => x.Name));

            var screens = provider.GetService<ISecondScreenSettingService>();
            await screens.SaveOrUpdateAsync(new SecondScreenSettingDto { Type = 2, RotationTime = 5 });
            await screens.SaveOrUpdateAsync(new SecondScreenSettingDto { Type = 1, RotationTime = 3 });
            // Second-screen settings are one per Type; type 2 is updated, and the list comes back
            // ordered by Type even though 2 was saved first.
            Assert.True(await screens.SaveOrUpdateAsync(new SecondScreenSettingDto { Type = 2, RotationTime = 9, ShowPrice = true }));
            Assert.Equal(new[] { 1, 2 }, (await screens.GetListAsync()).Select(x => x.Type));
            // An unknown type 3 yields a setting with RotationTime 0 rather than null.
            Assert.Equal((9, true, 0), (await screens.GetAsync(2)) is var s ? (s.RotationTime, s.ShowPrice, (await screens.GetAsync(3)).RotationTime) : default);
            // SetStatusAsync applies the status to every second-screen setting.
            Assert.True(await screens.SetStatusAsync(true));
            Assert.All(await screens.GetListAsync(), x => Assert.True(x.Status));
        }

        // S33 reservations: submit, list
        [Fact]
        public async Task ReservationsAreSubmittedAndListedByDay()
        {
            var provider = AppServices.SignedIn();
            var svc = provider.GetService<IReserveService>();
            // SubmitAsync takes no input and each call adds a reservation dated today; the list
            // filters by day, so tomorrow is empty.
            Assert.True(await svc.SubmitAsync());
            Assert.True(await svc.SubmitAsync());
            Assert.Equal(2, (await svc.GetListAsync(new ReserveRequestDto { ReserveDate = DateTime.Today })).Count);
            Assert.Empty(await svc.GetListAsync(new ReserveRequestDto { ReserveDate = DateTime.Today.AddDays(1) }));
        }

        /// <summary>
        /// Builds a dish sync DTO with empty practice and processing lists, so sync code that reads
        /// them finds lists.
        /// </summary>
        private static DishesSyncDto Dish(Guid id, string name, Guid? classify, int sort, params DishesSpecificationDto[] specs) => new DishesSyncDto
        {
            Id = id, Name = name, DishesClassifyId = classify, Sort = sort, DishesSpecification = specs.ToList(),
            DishesPracticeRelation = new List<DishesPracticeDto>(), DishesProcessingRelation = new List<DishesProcessingDto>(),
        };

        /// <summary>An open order on the table, with one dish row per price.</summary>
        private static async Task<Guid> OrderAsync(ServiceProvider provider, Guid? tableId, string orderNo, DateTime time, int diners, params decimal[] prices)
        {
            // The order is inserted already in Ordering at the given time, bypassing the order
            // service, so tests can place openings in the past.
            var id = Guid.NewGuid();
            await provider.GetService<OrderInfoRepository>().InsertAsync(new OrderInfo { Id = id, OrderNo = orderNo, DiningTableId = tableId, Status = OrderStatus.Ordering, CreationTime = time, ActualNumberDiners = diners });
            foreach (var price in prices)
            {
                // One dish row per price, each with a fresh dish id unless a test adds its own
                // rows.
                await provider.GetService<OrderDishesRepository>().InsertAsync(Row(id, price));
            }
            return id;
        }

        /// <summary>
        /// Builds an order dish row with original price equal to price, empty "[]" texts for
        /// specifications and processing, and the current time unless one is given; a new dish id
        /// is used when none is passed.
        /// </summary>
        private static OrderDishes Row(Guid orderId, decimal price, Guid? dishesId = null, bool isReturn = false, bool isGive = false, DateTime? time = null) => new OrderDishes
        {
            Id = Guid.NewGuid(), OrderId = orderId, DishesId = dishesId ?? Guid.NewGuid(), DishesPrice = price, OriginalPrice = price,
            IsReturn = isReturn, IsGive = isGive, Specifications = "[]", DishesProcessing = "[]", CreationTime = time ?? DateTime.Now,
        };
    }
}
