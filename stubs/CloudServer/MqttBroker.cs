// Stand-in for the cloud's MQTT broker: an MQTTnet server on 127.0.0.1 through which the cloud
// stand-in pushes messages to LocalService (topic lsp{tenantId}). Any user name and password are accepted.
// What the cloud pushes to a topic nobody subscribes is kept and delivered when a client subscribes to it.
using MQTTnet;
using MQTTnet.Server;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

/// <summary>
/// In-process MQTT broker of the cloud stand-in.
/// </summary>
public static class MqttBroker
{
    private static readonly Dictionary<string, List<MqttApplicationMessage>> _pending = new Dictionary<string, List<MqttApplicationMessage>>();
    private static MqttServer _server;

    /// <summary>Starts the broker on 127.0.0.1:port.</summary>
    public static async Task StartAsync(int port)
    {
        var options = new MqttServerOptionsBuilder()
            .WithDefaultEndpoint()
            .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
            .WithDefaultEndpointBoundIPV6Address(IPAddress.None)
            .WithDefaultEndpointPort(port)
            .Build();
        _server = new MqttServerFactory().CreateMqttServer(options);
        _server.ApplicationMessageNotConsumedAsync += e =>
        {
            lock (_pending)
            {
                var topic = e.ApplicationMessage.Topic;
                (_pending.TryGetValue(topic, out var kept) ? kept : _pending[topic] = new List<MqttApplicationMessage>()).Add(e.ApplicationMessage);
            }
            return Task.CompletedTask;
        };
        _server.ClientSubscribedTopicAsync += async e =>
        {
            List<MqttApplicationMessage> kept;
            lock (_pending)
            {
                _pending.Remove(e.TopicFilter.Topic, out kept);
            }
            foreach (var message in kept ?? new List<MqttApplicationMessage>())
            {
                await _server.InjectApplicationMessage(new InjectedMqttApplicationMessage(message) { SenderClientId = "cloud" });
            }
        };
        await _server.StartAsync();
    }

    /// <summary>Publishes a UTF-8 payload to every client subscribed to topic.</summary>
    public static Task PublishAsync(string topic, string payload)
    {
        var message = new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(payload).Build();
        return _server.InjectApplicationMessage(new InjectedMqttApplicationMessage(message) { SenderClientId = "cloud" });
    }

    /// <summary>Stops the broker.</summary>
    public static async Task StopAsync()
    {
        if (_server != null)
        {
            await _server.StopAsync();
            _server.Dispose();
            _server = null;
        }
    }
}
