using Microsoft.Extensions.DependencyInjection;
using Services.Dto.DiningTable;
using Services.Dto.Dishes;
using Services.Dto.Orders;
using Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;
using Xunit.Abstractions;

namespace LocalService.Tests
{
    /// <summary>
    /// The README's example of the service library: sign in, open a table, add a dish and settle in cash.
    /// </summary>
    public class ReadmeExample
    {
        private readonly ITestOutputHelper _output;

        public ReadmeExample(ITestOutputHelper output)
        {
            _output = output;
        }

        [Fact]
        public async Task SignInOpenTableAddDishesAndSettle()
        {
            // Services as App.xaml.cs builds them, on a new SQLite file, signed in at the cloud stand-in.
            var provider = AppServices.SignedIn();
            var orders = provider.GetService<IOrderService>();

            // Master data arrives as the cloud pushes it.
            var tableId = Guid.NewGuid();
            await provider.GetService<IDiningTableService>().SyncTableAsync(new DiningTableSyncDto { Id = tableId, Name = "A1" });
            var spec = new DishesSpecificationDto { Id = Guid.NewGuid(), Name = "标准", BasicPrice = 38m };
            var dishId = Guid.NewGuid();
            await provider.GetService<IDishesService>().SyncDishesAsync(new DishesSyncDto
            {
                Id = dishId,
                Name = "宫保鸡丁",
                DishesSpecification = new List<DishesSpecificationDto> { spec },
                DishesPracticeRelation = new List<DishesPracticeDto>(),
                DishesProcessingRelation = new List<DishesProcessingDto>(),
            });

            // The POS lists the dishes (with what is left to sell) before it orders.
            await provider.GetService<IDishesService>().GetListAsync(null, null, null);
            var orderNo = await orders.SubmitAsync(new SubmitOrderDto { DiningTableId = tableId, ActualNumberDiners = 2 });
            await orders.BatchAddDishesAsync(new AddDishesDto
            {
                OrderNo = orderNo,
                Dishes = new List<OrderDishesDto>
                {
                    new OrderDishesDto { DishesId = dishId, DishesName = "宫保鸡丁", DishesPrice = 38m, OriginalPrice = 38m, DishesSpecificationId = spec.Id, Specifications = new List<DishesSpecificationDto> { spec } },
                },
            });
            _output.WriteLine($"opened {orderNo}: {(await orders.GetInfoAsync(orderNo)).Dishes.Count} dish(es)");

            Assert.True(await orders.SettlementAsync(new OrderSettlementDto { OrderNo = orderNo, PayMethod = 2, PaidAmount = 38m }));
            var order = await orders.GetInfoAsync(orderNo);
            _output.WriteLine($"settled {order.OrderNo}: {order.Status}, paid {order.PaidAmount}");
            Assert.Equal(38m, order.PaidAmount);
        }
    }
}
