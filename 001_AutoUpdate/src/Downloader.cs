/*
 * Fetches the remote package.json and, when its version is newer, saves the zip into the download
 * folder. It then writes the package metadata to packageinfo.json, which MainWindow reads on a
 * later run. FindPackagesAndDownload is the entry point. It compares versions through
 * Constant.ToLongVersion and always ends the process. One shared HttpClient with a 30-minute
 * timeout serves every request.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;

namespace AutoUpdate;

public static class Downloader
{
    private static HttpClient _client;

    static Downloader()
    {
        _client = new HttpClient();
        _client.Timeout= TimeSpan.FromMinutes(30);
    }

    /// <summary>
    /// Because this is async void, callers cannot await it and it returns at its first pending
    /// request; the process exits here after the check, after the download, or on any exception.
    /// </summary>
    public static async void FindPackagesAndDownload(long version)
    {
        try
        {
            var package = await GetNewPackage(version);
            if (Constant.ToLongVersion(package.Version) > version)
            {
                await DownloadPackage(package);
            }
            else
            {
                // The up-to-date notice is shown only when the process was started with at least
                // one command-line argument.
                if (Environment.GetCommandLineArgs().Length > 1)
                {
                    MessageBox.Show("当前版本" + package.Version + "已是最新版本，无需升级！", "提示");
                }
            }
        }
        catch (Exception)
        {
            // Any network, parse or file error ends the process without a message and with exit
            // code 0.
            Environment.Exit(0);
        }
        Environment.Exit(0);
    }
    /// <summary>
    /// 在线获取本机更新包数量
    /// </summary>
    /// <returns></returns>
    private static async Task<long[]> GetLocalPackages(long version)
    {
        // Throws on a non-success status or a null JSON body; a body that is not a number array
        // makes the deserializer throw.
        var result = await _client.GetAsync($"{Constant.Host}UpdateService/GetPackages?version={version}");
        if (!result.IsSuccessStatusCode) throw new HttpRequestException("查找更新失败");
        var packages = System.Text.Json.JsonSerializer.Deserialize<long[]>(await result.Content.ReadAsStringAsync());
        if (packages == null) throw new Exception("更新包名称不是数字");
        return packages;
    }
    /// <summary>
    /// 在线获取最新更新包信息
    /// </summary>
    /// <returns></returns>
    private static async Task<PackageModel> GetNewPackage(long version)
    {
        string url = Constant.Host + "release/package.json";
        var result = await _client.GetAsync(url);
        if (!result.IsSuccessStatusCode) throw new HttpRequestException("查找更新失败");
        // This response is parsed with Newtonsoft, while the local JSON files use
        // System.Text.Json.
        var package = JsonConvert.DeserializeObject<PackageModel>(await result.Content.ReadAsStringAsync());
        if (package == null) throw new Exception("更新包信息获取失败");
        return package;
    }
    /// <summary>
    /// 下载某个更新包
    /// </summary>
    /// <param name="package">要下载的更新包</param>
    /// <returns></returns>
    private static async Task DownloadPackage(PackageModel package)
    {
        // The zip is named after the version, e.g. V1.0.0.2.zip, which
        // MainWindow.FindLocalPackages parses back into a number.
        string packageName = Path.Combine(Constant.DownloadDirectory, package.Version + ".zip");

        var result = await _client.GetAsync(package.Url);
        if (!result.IsSuccessStatusCode) throw new HttpRequestException("下载更新失败");
        using (var stream =await result.Content.ReadAsStreamAsync())
        {
            using (FileStream fileStream = new FileStream(packageName, FileMode.Create, FileAccess.Write))
            {
                    stream.CopyTo(fileStream);
            }
        }
        // This is written only after the zip has been fully copied to disk. Relaxed escaping keeps
        // non-ASCII text such as Content readable in the file.
        File.WriteAllText("packageinfo.json", System.Text.Json.JsonSerializer.Serialize(package,new JsonSerializerOptions() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
    }
}
