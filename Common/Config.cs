/*
 * Holds the local service's settings as static properties. Each property starts with a built-in
 * default. The static constructor runs once, before any member is first used, and overwrites a
 * default with the matching key from Config.json. Keys that are absent or null keep their default,
 * and a missing file keeps all of them.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace Common
{
    /// <summary>
    /// 本地服务配置，读取程序目录下的 Config.json
    /// </summary>
    public static class Config
    {
        static Config()
        {
            // AppContext.BaseDirectory is the application folder, so the file is found whatever
            // the current working directory is.
            var path = Path.Combine(AppContext.BaseDirectory, "Config.json");
            if (!File.Exists(path))
            {
                return;
            }
            var json = JObject.Parse(File.ReadAllText(path));
            // Property initializers run before this body, so the right side of ?? is the built-in
            // default. A missing key yields a null token and leaves that default in place.
            ConnectionString = (string)json[nameof(ConnectionString)] ?? ConnectionString;
            AuthPath = (string)json[nameof(AuthPath)] ?? AuthPath;
            CloudBaseAddress = (string)json[nameof(CloudBaseAddress)] ?? CloudBaseAddress;
            MqttHost = (string)json[nameof(MqttHost)] ?? MqttHost;
            // Ports are read as nullable ints, so an absent key falls back to the default. A value
            // that cannot convert throws, and an exception in a static constructor makes Config
            // unusable for the rest of the process.
            MqttPort = (int?)json[nameof(MqttPort)] ?? MqttPort;
            MqttUser = (string)json[nameof(MqttUser)] ?? MqttUser;
            MqttPassword = (string)json[nameof(MqttPassword)] ?? MqttPassword;
            AmqpHost = (string)json[nameof(AmqpHost)] ?? AmqpHost;
            AmqpPort = (int?)json[nameof(AmqpPort)] ?? AmqpPort;
            AmqpUser = (string)json[nameof(AmqpUser)] ?? AmqpUser;
            AmqpPassword = (string)json[nameof(AmqpPassword)] ?? AmqpPassword;
            AmqpExchange = (string)json[nameof(AmqpExchange)] ?? AmqpExchange;
            PosClientAddress = (string)json[nameof(PosClientAddress)] ?? PosClientAddress;
        }

        /// <summary>SQLite 连接字符串</summary>
        public static string ConnectionString { get; set; } = "DataSource=LocalService.db";

        /// <summary>设备激活令牌文件</summary>
        public static string AuthPath { get; set; } = "auth.txt";

        /// <summary>云端接口地址</summary>
        public static string CloudBaseAddress { get; set; } = "http://127.0.0.1:5080/";

        /// <summary>MQTT 服务器</summary>
        public static string MqttHost { get; set; } = "127.0.0.1";

        public static int MqttPort { get; set; } = 1883;

        /// <summary>MQTT 账号与密码，只在 Config.json 中</summary>
        public static string MqttUser { get; set; }

        public static string MqttPassword { get; set; }

        /// <summary>AMQP 服务器</summary>
        public static string AmqpHost { get; set; } = "127.0.0.1";

        public static int AmqpPort { get; set; } = 5672;

        public static string AmqpUser { get; set; } = "guest";

        public static string AmqpPassword { get; set; } = "guest";

        public static string AmqpExchange { get; set; } = "amq.topic";

        /// <summary>POS 前端地址</summary>
        public static string PosClientAddress { get; set; } = "http://127.0.0.1:5090/";
    }
}
