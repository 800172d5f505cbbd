/*
 * Checks the repositories and SqlSugar queries against a temporary SQLite file. xUnit makes a new
 * instance per test, so each test gets its own file. The constructor opens a SqlSugarClient on
 * that file and creates the database with one table per type in the Entitys namespace; Dispose
 * releases pooled connections and deletes the file. Tests insert rows through the repositories and
 * read them back, including navigation loading with Includes.
 */
using Common.Enums;
using Db;
using Entitys;
using Microsoft.Data.Sqlite;
using Repository;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LocalService.Tests
{
    /// <summary>
    /// Repositories over a temporary SQLite file whose tables are made as App.InitDb makes them.
    /// </summary>
    public class DataLayerTests : IDisposable
    {
        /// <summary>
        /// The Guid in N format makes the name unique per instance, so parallel tests never share a
        /// file.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), $"datalayer-{Guid.NewGuid():N}.db");
        private readonly SqlSugarClient _db;
        /// <summary>
        /// Every type in the OrderInfo assembly whose namespace is exactly "Entitys"; InitTables
        /// uses this list, and the first test expects one table per type name.
        /// </summary>
        private readonly Type[] _entityTypes = typeof(OrderInfo).Assembly.GetTypes().Where(c => c.Namespace == "Entitys").ToArray();

        public DataLayerTests()
        {
            _db = new SqlSugarClient(DbConfig.Create("DataSource=" + _file));
            _db.DbMaintenance.CreateDatabase();
            // The tables have to exist before any repository call, and CreateDatabase runs first.
            _db.CodeFirst.InitTables(_entityTypes);
        }

        public void Dispose()
        {
            // Microsoft.Data.Sqlite pools connections, and a pooled connection keeps the file
            // open; clearing the pools first lets File.Delete succeed where an open file would be
            // locked.
            SqliteConnection.ClearAllPools();
            File.Delete(_file);
        }

        [Fact]
        public void InitTables_MakesATableForEveryEntity()
        {
            // A raw connection outside SqlSugar reads sqlite_master, so the check does not rest on
            // the ORM's own view of the tables.
            using (var connection = new SqliteConnection("DataSource=" + _file))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table'";
                var tables = new List<string>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        tables.Add(reader.GetString(0));
                    }
                }

                // Both sides are sorted by name, so order is ignored, but any missing or extra
                // table fails the test.
                Assert.Equal(_entityTypes.Select(t => t.Name).OrderBy(n => n), tables.OrderBy(n => n));
            }
        }

        [Fact]
        public async Task Repository_InsertsQueriesUpdatesAndDeletes()
        {
            var repository = new OrderInfoRepository(_db);
            // The 250 ms and the three decimal places of PaidAmount check that DateTime and
            // decimal come back from the round trip without rounding.
            var created = new DateTime(2024, 5, 6, 12, 30, 15, 250);
            var order = new OrderInfo { OrderNo = "A001", Status = OrderStatus.Ordering, OrderType = OrderType.Foreground, DiningTableId = Guid.NewGuid(), PaidAmount = 12.345m, CreationTime = created };

            Assert.True(await repository.InsertAsync(order));
            // Inserting with an empty Id fills the Id in on the object itself.
            Assert.NotEqual(Guid.Empty, order.Id);
            var loaded = await repository.GetSingleAsync(x => x.OrderNo == "A001");
            // One tuple compares six fields at once; PaidDate was never set, so it reads back as
            // null.
            Assert.Equal((OrderStatus.Ordering, OrderType.Foreground, order.DiningTableId, 12.345m, created, (DateTime?)null),
                (loaded.Status, loaded.OrderType, loaded.DiningTableId, loaded.PaidAmount, loaded.CreationTime, loaded.PaidDate));

            loaded.Status = OrderStatus.Paid;
            Assert.True(await repository.UpdateAsync(loaded));
            Assert.Equal(OrderStatus.Paid, (await repository.GetByIdAsync(order.Id)).Status);

            // Deleting by predicate removes the updated row; GetFirstAsync then gives null rather
            // than throwing.
            Assert.True(await repository.DeleteAsync(x => x.Status == OrderStatus.Paid));
            Assert.Null(await repository.GetFirstAsync(x => x.Id == order.Id));
        }

        [Fact]
        public async Task Includes_FillsOneToManyAndOneToOneBeforeFiltering()
        {
            var table = new DiningTable { Name = "A1" };
            await new DiningTableRepository(_db).InsertAsync(table);
            var order = new OrderInfo { OrderNo = "A002", DiningTableId = table.Id };
            await new OrderInfoRepository(_db).InsertAsync(order);
            await new OrderDishesRepository(_db).InsertRangeAsync(new List<OrderDishes> { new OrderDishes { OrderId = order.Id }, new OrderDishes { OrderId = order.Id } });

            // The Where filters on the navigation property DiningTable.Name, and it comes before
            // the Includes that load the related rows.
            var orders = await new OrderInfoRepository(_db).AsQueryable()
                .Where(x => x.DiningTable.Name == "A1")
                .Includes(x => x.Dishes)
                .Includes(x => x.DiningTable)
                .ToListAsync();

            // Exactly one order matches table A1, and both dish rows are attached to it.
            Assert.Equal(2, Assert.Single(orders).Dishes.Count);
        }

        [Fact]
        public async Task GetInfoById_ReturnsTheOrderWithItsDishes()
        {
            var repository = new OrderInfoRepository(_db);
            var order = new OrderInfo { OrderNo = "A003" };
            await repository.InsertAsync(order);
            // This dish row is marked as returned, yet GetInfoById still lists it.
            await new OrderDishesRepository(_db).InsertAsync(new OrderDishes { OrderId = order.Id, DishesName = "鱼", IsReturn = true });

            var info = await repository.GetInfoById("A003");

            Assert.Equal("鱼", Assert.Single(info.Dishes).DishesName);
            // An unknown order number gives null, not an exception.
            Assert.Null(await repository.GetInfoById("none"));
        }

        [Fact]
        public async Task DiningTableGetList_FiltersAndLoadsOpenOrders()
        {
            var tables = new DiningTableRepository(_db);
            var area = Guid.NewGuid();
            // Both tables share the area and match the name "B", but only B1 is frozen, so the
            // status filter is what drops B2.
            var busy = new DiningTable { Name = "B1", DiningTableAreaId = area, Status = DiningTableStatus.TableFrozen };
            await tables.InsertRangeAsync(new List<DiningTable> { busy, new DiningTable { Name = "B2", DiningTableAreaId = area, Status = DiningTableStatus.TableIdle } });
            await new OrderInfoRepository(_db).InsertRangeAsync(new List<OrderInfo>
            {
                new OrderInfo { OrderNo = "B1-2", DiningTableId = busy.Id, Status = OrderStatus.Ordering, CreationTime = DateTime.Now },
                new OrderInfo { OrderNo = "B1-1", DiningTableId = busy.Id, Status = OrderStatus.Ordering, CreationTime = DateTime.Now.AddHours(-1) },
                new OrderInfo { OrderNo = "B1-0", DiningTableId = busy.Id, Status = OrderStatus.Paid }
            });

            // The arguments, in order: name keyword, status, area id, and a null fourth filter.
            var list = await tables.GetListAsync("B", DiningTableStatus.TableFrozen, area, null);

            // B1's open orders come back oldest first (B1-1 is an hour older than B1-2), and the
            // paid order B1-0 is left out.
            Assert.Equal(new[] { "B1-1", "B1-2" }, Assert.Single(list).Orders.Select(o => o.OrderNo));
        }
    }
}
