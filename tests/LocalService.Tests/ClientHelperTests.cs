using Common;
using Common.AliAmqp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace LocalService.Tests
{
    /// <summary>
    /// MQTT push, AMQP publish and the POS client channel.
    /// </summary>
    public class ClientHelperTests
    {
        public ClientHelperTests()
        {
            StandIns.EnsureStarted();
        }

        [Fact]
        public async Task MqttPushReachesSubscribeWithTypeAndBody()
        {
            var tenantId = Guid.NewGuid();
            var received = new TaskCompletionSource<TestEventArgs>();
            var mqtt = new MQTT();
            // TrySetResult keeps a second message from throwing; only the first is checked.
            mqtt.Subscribe += (sender, e) => received.TrySetResult(e);
            await mqtt.ClientStart(Config.MqttUser, Config.MqttPassword, tenantId);
            var body = JsonConvert.SerializeObject(new List<Guid> { Guid.NewGuid() });

            await MqttBroker.PublishAsync($"lsp{tenantId}", JsonConvert.SerializeObject(new { Name = "DishesDelete", Type = 8, Message = body }));

            var e = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(8, e.Type);
            Assert.Equal(body, e.Message);
        }

        [Fact]
        public void AmqpPublishIsTrueOnlyWhenTheBrokerTakesIt()
        {
            var message = new SyncModel<List<int>> { Type = 5, Data = new List<int> { 1 } };
            Assert.True(AliAmqpHelper.Publish(message, routingKey: "msg.workingRecordData.prod"));

            var port = Config.AmqpPort;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the OS choose a free loopback port. Stopping the listener straight away
            // leaves that port with nothing listening, so the publish below cannot connect.
            Config.AmqpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            try
            {
                Assert.False(AliAmqpHelper.Publish(message, routingKey: "msg.workingRecordData.prod"));
            }
            finally
            {
                // Config.AmqpPort is static, so it is restored even when the assertion fails,
                // keeping later tests on the working broker port.
                Config.AmqpPort = port;
            }
        }

        [Fact]
        public async Task QueuedPrintJobReachesPosClient()
        {
            var id = Guid.NewGuid();
            await PrintChannelHelper<string>.WriteAsync(JsonConvert.SerializeObject(new ClientPrintModel<string> { id = id, deviceName = "Kitchen", message = "ticket" }));

            // Polls up to 100 times with 100 ms pauses, about ten seconds in all, and stops as
            // soon as a line holds the id.
            for (var i = 0; i < 100 && !PrintLines().Any(x => x.Contains(id.ToString())); i++)
            {
                await Task.Delay(100);
            }
            Assert.Contains(PrintLines(), x => x.Contains(id.ToString()) && x.Contains("Kitchen"));
        }

        private static IEnumerable<string> PrintLines()
        {
            return File.Exists(StandIns.PosClientLog) ? File.ReadAllLines(StandIns.PosClientLog).Where(x => x.StartsWith("print\t")) : Enumerable.Empty<string>();
        }
    }
}
