// Stand-in for the cloud services of the POS maker: the HTTP API (api/{service}/{action}, JSON) behind
// Common's cloud clients, and the MQTT broker it pushes master data through. Hostable in-process.
using Common;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CloudServer
{
    public static class Program
    {
        private static CloudState _state;

        public static async Task Main()
        {
            var app = await StartAsync(Config.CloudBaseAddress, Config.MqttPort);
            await app.WaitForShutdownAsync();
        }

        /// <summary>
        /// Starts the HTTP API on url and the MQTT broker on mqttPort, with fresh state from seed.json.
        /// Stopping the returned application stops both.
        /// </summary>
        public static async Task<WebApplication> StartAsync(string url, int mqttPort)
        {
            _state = CloudState.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            await MqttBroker.StartAsync(mqttPort);
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url.TrimEnd('/'));
            var app = builder.Build();
            app.Map("api/{service}/{action}", HandleAsync);
            app.Lifetime.ApplicationStopped.Register(() => MqttBroker.StopAsync().Wait());
            await app.StartAsync();
            return app;
        }

        /// <summary>
        /// Test hook: the customer has paid the pending gateway payment of this order.
        /// </summary>
        public static bool MarkPaid(string orderNo)
        {
            return _state.MarkPaid(orderNo);
        }

        /// <summary>
        /// GET takes its arguments from the query string, other methods from the JSON body.
        /// Answers the result as JSON, or an error status with {"message": …}.
        /// </summary>
        private static async Task HandleAsync(HttpContext context, string service, string action)
        {
            var request = context.Request;
            var args = HttpMethods.IsGet(request.Method)
                ? new JObject(request.Query.Select(q => new JProperty(q.Key, q.Value.ToString())))
                : JToken.Parse(await new StreamReader(request.Body).ReadToEndAsync());
            Guid.TryParse(request.Headers["TenantId"], out var tenantId);
            object result;
            try
            {
                result = await _state.HandleAsync($"{service}/{action}".ToLowerInvariant(), request.Headers.Authorization.ToString().Replace("Bearer ", ""), tenantId, args);
            }
            catch (BadHttpRequestException ex)
            {
                context.Response.StatusCode = ex.StatusCode;
                result = new { message = ex.Message };
            }
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(JsonConvert.SerializeObject(result));
        }
    }
}
