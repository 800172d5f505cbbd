/*
 * Sets up the update folders under the current directory and loads the installed version from
 * uppackage.json and pending package details from packageinfo.json. All of this happens once, in
 * the static constructor, on first use of any member. ToLongVersion turns "V"-prefixed dotted
 * versions into one comparable number for the updater.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace AutoUpdate;

public static class Constant
{
    public static string Host = "https://download.updates.example/";

    public static string DownloadDirectory { get; private set; }
    public static string UnzipDirectory { get; private set; }
    public static string BackupDirectory { get; private set; }

    public static ConfigFile Config { get; private set; }

    public static PackageModel PackageInfo { get; private set; }

    /// <summary>
    /// Relative file names here and in the readers resolve against the current directory, so the
    /// working directory must be the application folder.
    /// </summary>
    static Constant()
    {
        string baseDir=Path.Combine(Environment.CurrentDirectory,"更新");
        DownloadDirectory= Path.Combine(baseDir, "下载");
        UnzipDirectory= Path.Combine(baseDir, "解压");
        BackupDirectory= Path.Combine(baseDir, "备份");
        if (!Directory.Exists(DownloadDirectory)) Directory.CreateDirectory(DownloadDirectory);
        if (!Directory.Exists(UnzipDirectory)) Directory.CreateDirectory(UnzipDirectory);
        if (!Directory.Exists(BackupDirectory)) Directory.CreateDirectory(BackupDirectory);
        Config = ReadLocalVersion();
        PackageInfo = ReadLocalPackageVersion();
    }
    private static ConfigFile ReadLocalVersion()
    {
        //如果不存在配置文件，则更新全部
        if (!File.Exists("uppackage.json")) return new ConfigFile() { Version="V1.0.0.0" };
        // A null result is not checked here and would surface as a NullReferenceException when
        // Version is read.
        return JsonSerializer.Deserialize<ConfigFile>(File.ReadAllText("uppackage.json"))!;
    }

    private static PackageModel ReadLocalPackageVersion()
    {
        // A missing file gives a model whose strings are all null.
        if (!File.Exists("packageinfo.json")) return new PackageModel();
        return JsonSerializer.Deserialize<PackageModel>(File.ReadAllText("packageinfo.json"))!;
    }

    public static long ToLongVersion(string version)
    {
        return version.Replace("V","").Split('.').Aggregate(0L, (result, part) => result * 10000 + long.Parse(part));
    }

    public class ConfigFile
    {
        public string Version { get; set; }
    }
}
