// Stand-in for the cloud's MQTT broker: an MQTTnet server on 127.0.0.1 through which the cloud
// stand-in pushes messages to LocalService (topic lsp{tenantId}). Any user name and password are accepted.
using MQTTnet;
using MQTTnet.Server;
using System.Net;
using System.Threading.Tasks;

/// <summary>
/// In-process MQTT broker of the cloud stand-in.
/// </summary>
public static class MqttBroker
{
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
