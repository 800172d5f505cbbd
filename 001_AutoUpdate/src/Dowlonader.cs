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

public static class Dowlonader
{
    private static HttpClient _client;

    static Dowlonader()
    {
        _client = new HttpClient();
        _client.Timeout= TimeSpan.FromMinutes(30);
    }

    public static async void FindPackagseAndDownload(long version)
    {
        try
        {
            var packages = await GetNewPackages(version);
            if (Constant.ToLongVersion(packages.Version) > version)
            {
                await DownloadPackage(packages);
            }
            else
            {
                if (Environment.GetCommandLineArgs().Length > 1)
                {
                    MessageBox.Show("当前版本" + packages.Version + "已是最新版本，无需升级！", "提示");
                }
            }
        }
        catch (Exception)
        {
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
        var result = await _client.GetAsync($"{Constant.Host}UpdateService/GetPackages?version={version}");
        if (!result.IsSuccessStatusCode) throw new HttpRequestException("查找更新失败");
        var packages = System.Text.Json.JsonSerializer.Deserialize<long[]>(await result.Content.ReadAsStringAsync());
        if (packages == null) throw new Exception("更新包名称不是数字");
        return packages;
    }
    /// <summary>
    /// 在线获取更新包数量
    /// </summary>
    /// <returns></returns>
    private static async Task<PackageModel> GetNewPackages(long version)
    {
        string url = Constant.Host + "release/package.json";
        var result = await _client.GetAsync(url);
        if (!result.IsSuccessStatusCode) throw new HttpRequestException("查找更新失败");
        var packages = JsonConvert.DeserializeObject<PackageModel>(await result.Content.ReadAsStringAsync());
        if (packages == null) throw new Exception("更新包信息获取失败");
        return packages;
    }
    /// <summary>
    /// 下载某个更新包
    /// </summary>
    /// <param name="packages">要下载的更新包列表</param>
    /// <returns></returns>
    private static async Task DownloadPackage(PackageModel packages)
    {
        string packageName = Path.Combine(Constant.DownloadDirect, packages.Version + ".zip");

        var result = await _client.GetAsync(packages.Url);
        if (!result.IsSuccessStatusCode) throw new HttpRequestException("下载更新失败");
        using (var stream =await result.Content.ReadAsStreamAsync())
        {
            using (FileStream fileStream = new FileStream(packageName, FileMode.Create, FileAccess.Write))
            {
                    stream.CopyTo(fileStream);
            }
        }
        File.WriteAllText("packageinfo.json", System.Text.Json.JsonSerializer.Serialize(packages,new JsonSerializerOptions() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
    }
}
