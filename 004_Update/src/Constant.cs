using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Update
{
#pragma warning restore format
    public static class Constant
    {
        public static string Host = "https://download.example/";

        public static string DownloadDirect { get; private set; }

        public static string UnzipDirect { get; private set; }

        public static string BackupDirect { get; private set; }

        public static ConfigFile Config { get; private set; }
        static Constant()
        {
            var path = Path.Combine(Environment.CurrentDirectory,"更新");
            DownloadDirect = Path.Combine(path, "下载");
            UnzipDirect = Path.Combine(path, "解压");
            BackupDirect = Path.Combine(path, "备份");

            if (!Directory.Exists(DownloadDirect))
            {
                Directory.CreateDirectory(DownloadDirect);
            }
            if (!Directory.Exists(UnzipDirect))
            {
                Directory.CreateDirectory(UnzipDirect);
            }
            if (!Directory.Exists(BackupDirect))
            {
                Directory.CreateDirectory(BackupDirect);
            }

            Config = ReadLocalVersion();
        }

        private static ConfigFile ReadLocalVersion()
        {
            if (!File.Exists("uppackage.json"))
            {
                return new()
                {
                    Version = "V1.0.0.0",
                };
            }
            var fileString = File.ReadAllText("uppackage.json");
            var result = JsonSerializer.Deserialize<ConfigFile>(fileString);
            return result;
        }

        public static long ToLongVersion(string version)
        {
            return version.Replace("V", "").Split('.').Aggregate(0L, (result, part) => result * 10000 + long.Parse(part));
        }

        public class ConfigFile
        {
            public string Version { get; set; }
        }
    }
}
