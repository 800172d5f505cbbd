/*
 * Publishes sync payloads to the AMQP broker named in Config and reports success as a bool instead
 * of throwing. Each call opens its own connection and channel, sends one persistent JSON message,
 * waits for the broker's confirmation, then disposes both.
 */
using Newtonsoft.Json;
using NLog;
using RabbitMQ.Client;
using System;
using System.Text;

namespace Common.AliAmqp
{
    /// <summary>
    /// 同步消息
    /// </summary>
    public class SyncModel<T>
    {
        /// <summary>消息类型，5 为交班记录</summary>
        public int Type { get; set; }

        public T Data { get; set; }
    }

    /// <summary>
    /// 向 AMQP 服务器（Config.Amqp*）发布消息
    /// </summary>
    public static class AliAmqpHelper
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 以 JSON 发布到 Config.AmqpExchange；服务器确认收到才返回 true，连不上或未确认返回 false
        /// </summary>
        public static bool Publish(object message, string routingKey)
        {
            try
            {
                // No connection is reused, so each publish pays for a fresh connect, capped at 5
                // seconds.
                var factory = new ConnectionFactory
                {
                    HostName = Config.AmqpHost,
                    Port = Config.AmqpPort,
                    UserName = Config.AmqpUser,
                    Password = Config.AmqpPassword,
                    RequestedConnectionTimeout = TimeSpan.FromSeconds(5)
                };
                using var connection = factory.CreateConnection();
                using var channel = connection.CreateModel();
                // Publisher confirms must be switched on before publishing, or WaitForConfirms
                // below cannot be used.
                channel.ConfirmSelect();
                var properties = channel.CreateBasicProperties();
                properties.ContentType = "application/json";
                properties.Persistent = true;
                channel.BasicPublish(Config.AmqpExchange, routingKey, properties, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message)));
                // Returns the broker's verdict on the message, waiting at most 5 seconds. Callers
                // mark rows as synced only when this is true.
                return channel.WaitForConfirms(TimeSpan.FromSeconds(5));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "AMQP发布失败");
                return false;
            }
        }
    }
}
