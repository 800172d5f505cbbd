/*
 * Runs LocalService parts on service providers built by AppServices.Build: the OWIN web endpoint
 * over HTTP, event pushes through ProxyLazy, MQTT messages handed to the event bus, and the
 * scheduled sync jobs run by hand. The tests set process-wide state (OWINStart.ServiceProvider,
 * App.Current.ServiceProvider and the YtSession tenant), which is why the class sits in the
 * "Session" collection and does not run alongside other members of it. Each test then checks the
 * result in the repositories of the provider it installed. The tests that reach the cloud call
 * StandIns.EnsureStarted first.
 */
using Common;
using Entitys;
using LocalService.EventBus;
using LocalService.EventBus.EventProxy;
using LocalService.Job;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OWINServer;
using Repository;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace LocalService.Tests
{
    /// <summary>
    /// LocalService parts: web endpoint, event bus, scheduled syncs (services as App builds them).
    /// </summary>
    [Collection("Session")]
    public class LocalServiceTests
    {
        [Fact]
        public async Task WebEndpointSignsInAndHandsOutServices()
        {
            StandIns.EnsureStarted();
            // Binding to port 0 lets the OS pick a free port; the listener is stopped right after
            // its port is read, so the web endpoint can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var address = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();
            // The provider is assigned before the endpoint starts.
            OWINStart.ServiceProvider = AppServices.Build();
            var signedIn = false;
            // The infoEvent handler records whether a sign-in reached the endpoint's success path.
            OWINStart.Start(address).infoEvent += (sender, e) => signedIn = true;
            using var client = new HttpClient { BaseAddress = new Uri(address) };
            // A local helper that posts the body as JSON and adds a Token header only when a token
            // is given.
            Task<HttpResponseMessage> PostAsync(string route, object body, string token = null)
            {
                var request = new HttpRequestMessage(HttpMethod.Post, route) { Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json") };
                if (token != null)
                {
                    request.Headers.Add("Token", token);
                }
                return client.SendAsync(request);
            }

            // A wrong password on this route gives 400 and Code -1 in the body, and raises no
            // infoEvent.
            var refused = await PostAsync("/api/Account/LoginAsync", new { tenant = "10001", userName = "1001", password = "wrong" });
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Equal(-1, (int)JObject.Parse(await refused.Content.ReadAsStringAsync())["Code"]);
            Assert.False(signedIn);

            // The correct sign-in, on the IAccountService route, raises infoEvent and returns a
            // body that holds a Token.
            var login = JObject.Parse(await (await PostAsync("/api/IAccountService/LoginAsync", new { tenant = "10001", userName = "1001", password = "123456" })).Content.ReadAsStringAsync());
            Assert.True(signedIn);
            // The token from sign-in goes in the Token header. The body wraps the input in a dto
            // field, and the reply is the literal text true.
            var working = await PostAsync("/api/WorkingRecord/WorkingAsync", new { dto = new { PettyCash = 100 } }, (string)login["Token"]);
            Assert.Equal("true", await working.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task PushedTableAndDishReachTheDatabase()
        {
            var provider = AppServices.Build();
            // Installed globally because the event handlers write to the repositories of this
            // provider, as the reads below show.
            App.Current.ServiceProvider = provider;
            var tableId = Guid.NewGuid();
            var dishId = Guid.NewGuid();

            // The payload is a JSON string, the same form in which the MQTT handler below passes
            // messages on.
            await ProxyLazy.Value.SetEvent(EventsDefinition.DiningTable, JsonConvert.SerializeObject(new { Id = tableId, Name = "A1", NumberDine = 4 }));
            await ProxyLazy.Value.SetEvent(EventsDefinition.Dishes, JsonConvert.SerializeObject(new
            {
                Id = dishId,
                Name = "鱼香肉丝",
                DishesSpecification = new[] { new { Id = Guid.NewGuid(), Name = "大份", BasicPrice = 28m } },
                DishesPracticeRelation = new object[0],
                DishesProcessingRelation = new object[0],
            }));

            Assert.Equal("A1", (await provider.GetService<DiningTableRepository>().GetFirstAsync(x => x.Id == tableId)).Name);
            // The dish's single specification price of 28 shows up as the dish's StartPrice.
            Assert.Equal(28m, (await provider.GetService<DishesRepository>().GetFirstAsync(x => x.Id == dishId)).StartPrice);

            // A clear push keeps only the listed dishes.
            await ProxyLazy.Value.SetEvent(EventsDefinition.DishesClear, "[]");
            Assert.Empty(await provider.GetService<DishesRepository>().GetListAsync());
        }

        [Fact]
        public async Task SignInPullsMasterDataThatArrivesOverMqttIntoTheDatabase()
        {
            StandIns.EnsureStarted();
            var provider = AppServices.Build();
            App.Current.ServiceProvider = provider;
            // As App starts MQTT and hands each message to the event bus (App.ReceiveMqttMessage).
            var mqtt = new MQTT();
            // Same handler shape as in App: the message's type number is cast to EventsDefinition
            // before it reaches the event bus.
            EventHandler<TestEventArgs> receiveMqttMessage = async (sender, e) => await ProxyLazy.Value.SetEvent<string>((EventsDefinition)e.Type, e.Message);
            mqtt.Subscribe += receiveMqttMessage;
            // No auth file, so no tenant at start: App subscribes only after the sign-in (StartSubMessage).
            await mqtt.ClientStart(Config.MqttUser, Config.MqttPassword, null);

            // Sign-in sets YtSession<Guid>.TenantId, which names the topic lsp<tenant> subscribed
            // to next.
            await provider.GetService<Services.Interfaces.IAccountService>().LoginAsync("10001", "1001", "123456");
            await mqtt.ClientSubscribeTopic($"lsp{YtSession<Guid>.TenantId}");

            var dishes = provider.GetService<DishesRepository>();
            // Messages arrive asynchronously, so this polls up to 50 times, 100 ms apart (about 5
            // s), until four dishes are stored.
            for (var i = 0; i < 50 && (await dishes.GetListAsync()).Count < 4; i++)
            {
                await Task.Delay(100);
            }
            // Four dishes, four tables and three dish categories are what the sign-in sends for
            // this tenant.
            Assert.Equal(4, (await dishes.GetListAsync()).Count);
            Assert.Equal(4, (await provider.GetService<DiningTableRepository>().GetListAsync()).Count);
            Assert.Equal(3, (await provider.GetService<DishesClassifyRepository>().GetListAsync()).Count);
            // The handler is detached, so later messages are no longer written into this provider.
            mqtt.Subscribe -= receiveMqttMessage;
        }

        [Fact]
        public async Task ScheduledJobsSendUnsyncedRecordsAndMarkThem()
        {
            var provider = AppServices.Build();
            App.Current.ServiceProvider = provider;
            // A fresh tenant id for the session that the sync jobs run under.
            YtSession<Guid>.TenantId = Guid.NewGuid();
            var orderId = Guid.NewGuid();
            // Each row is inserted with an explicit Id and with IsSync left unset.
            await provider.GetService<OrderInfoRepository>().InsertAsync(new OrderInfo { Id = orderId, OrderNo = "OD1" });
            await provider.GetService<OrderDishesRepository>().InsertAsync(new OrderDishes { Id = Guid.NewGuid(), OrderId = orderId, DishesName = "鱼香肉丝" });
            await provider.GetService<DiningTableRepository>().InsertAsync(new DiningTable { Id = Guid.NewGuid(), Name = "A1" });
            await provider.GetService<WorkingRecordRepository>().InsertAsync(new WorkingRecord { Id = Guid.NewGuid(), StartDate = DateTime.Now });

            // The jobs run directly with a null context instead of through a scheduler.
            await new OrderSyncOrder().Execute(null);
            await new DiningTableStatusSync().Execute(null);
            await new WorkingRecordSync().Execute(null);

            // Every row of each of the four tables now has IsSync set.
            Assert.All(await provider.GetService<OrderInfoRepository>().GetListAsync(), x => Assert.True(x.IsSync));
            Assert.All(await provider.GetService<OrderDishesRepository>().GetListAsync(), x => Assert.True(x.IsSync));
            Assert.All(await provider.GetService<DiningTableRepository>().GetListAsync(), x => Assert.True(x.IsSync));
            Assert.All(await provider.GetService<WorkingRecordRepository>().GetListAsync(), x => Assert.True(x.IsSync));
        }
    }
}
