/*
 * Creates the updater's working folders under the current directory and loads the local version
 * record once, in the static constructor. ToLongVersion turns version strings into comparable
 * numbers for both the download check and the package scan.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Update
{
    public static class Constant
    {
        public static string Host = "https://download.example/";

        public static string DownloadDirectory { get; private set; }

        public static string UnzipDirectory { get; private set; }

        public static string BackupDirectory { get; private set; }

        public static ConfigFile Config { get; private set; }
        /// <summary>
        /// Creates the download, unzip and backup folders when they are absent, so later scans and
        /// writes can assume they exist.
        /// </summary>
        static Constant()
        {
            var path = Path.Combine(Environment.CurrentDirectory,"更新");
            DownloadDirectory = Path.Combine(path, "下载");
            UnzipDirectory = Path.Combine(path, "解压");
            BackupDirectory = Path.Combine(path, "备份");

            if (!Directory.Exists(DownloadDirectory))
            {
                Directory.CreateDirectory(DownloadDirectory);
            }
            if (!Directory.Exists(UnzipDirectory))
            {
                Directory.CreateDirectory(UnzipDirectory);
            }
            if (!Directory.Exists(BackupDirectory))
            {
                Directory.CreateDirectory(BackupDirectory);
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
