/*
 * Wraps one MQTT client that connects with credentials to the configured host and port. For each
 * incoming message it parses the JSON payload into TestEventArgs and raises the Subscribe event.
 * ClientStart must run first, because it builds the options that every later connect attempt
 * reuses. Connect, subscribe and handler failures are logged and never thrown.
 */
using MQTTnet;
using Newtonsoft.Json;
using NLog;
using System;
using System.Threading.Tasks;

namespace Common
{
    /// <summary>
    /// 云端推送消息：Type 为事件类型，Message 为数据的 JSON
    /// </summary>
    public class TestEventArgs : EventArgs
    {
        public string Name { get; set; }

        public int Type { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// MQTT 客户端，连接 Config.MqttHost:MqttPort，收到的每条消息触发 Subscribe
    /// </summary>
    public class MQTT
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IMqttClient _client = new MqttClientFactory().CreateMqttClient();
        private MqttClientOptions _options;

        /// <summary>收到推送</summary>
        public event EventHandler<TestEventArgs> Subscribe;

        public MQTT()
        {
            // The handler parses the payload and invokes Subscribe synchronously, then returns a
            // completed task. Subscriber work that continues after an await runs outside this try
            // block.
            _client.ApplicationMessageReceivedAsync += e =>
            {
                try
                {
                    Subscribe?.Invoke(this, JsonConvert.DeserializeObject<TestEventArgs>(e.ApplicationMessage.ConvertPayloadToString()));
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "MQTT消息处理失败");
                }
                return Task.CompletedTask;
            };
        }

        /// <summary>
        /// 连接服务器，有租户时订阅 lsp{tenantId}；失败只记日志
        /// </summary>
        public async Task ClientStart(string user, string password, Guid? tenantId)
        {
            _options = new MqttClientOptionsBuilder().WithTcpServer(Config.MqttHost, Config.MqttPort).WithCredentials(user, password).Build();
            if (await ConnectAsync() && tenantId.HasValue)
            {
                // With a tenant, the topic is "lsp" followed by the tenant Guid's standard text
                // form. Without one, the client is connected but subscribed to nothing.
                await ClientSubscribeTopic($"lsp{tenantId}");
            }
        }

        /// <summary>
        /// 订阅主题，未连接时先连接；失败只记日志
        /// </summary>
        public async Task ClientSubscribeTopic(string topic)
        {
            try
            {
                if (await ConnectAsync())
                {
                    await _client.SubscribeAsync(topic);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"MQTT订阅失败: {topic}");
            }
        }

        private async Task<bool> ConnectAsync()
        {
            try
            {
                // A client that is already connected counts as success, so repeated calls cost
                // little.
                if (!_client.IsConnected)
                {
                    await _client.ConnectAsync(_options);
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "MQTT连接失败");
                return false;
            }
        }
    }
}
