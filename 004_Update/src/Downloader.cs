/*
 * Fetches the remote package descriptor and, when its version is above the local one, saves the
 * zip into the download folder for the updater window to install on a later start.
 * FindPackagesAndDownload drives the flow: GetNewPackage fetches and parses the descriptor, and
 * DownloadPackage streams the archive to disk. All requests share one HttpClient, and the process
 * ends after the check whatever its outcome.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Update
{
    public static class Downloader
    {
        public static async void FindPackagesAndDownload(long version)
        {
            try
            {
                var newPackage = await GetNewPackage(version);

                // Both versions are compared as numbers from ToLongVersion, so an equal or older
                // remote version downloads nothing.
                if (Constant.ToLongVersion(newPackage.Version) > version)
                {
                    await DownloadPackage(newPackage);
                    _ = System.Windows.MessageBox.Show("发现新版本，请手动重启应用进行更新！");
                }
            }
            catch (Exception e)
            {
                // Any failure in fetching, parsing or saving lands here, including a remote
                // version string that ToLongVersion cannot parse.
                _ = System.Windows.MessageBox.Show("发现了新的版本，但为您拉取更新包时出现问题，请联系服务商！ " + e.Message);
                Console.WriteLine("查找或下载更新包失败，" + e.Message);
            }
            // Reached on every path: after a download, when nothing is newer, and after an error.
            Environment.Exit(0);
        }
        private static HttpClient _client;
        static Downloader()
        {
            _client = new HttpClient();
        }

        private static async Task<long[]> GetLocalPackages(long version)
        {
            var response = await _client.GetAsync($"{Constant.Host}UpdateService/GetPackages?version={version}");
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException("查找更新失败", null);
            }
            var content = await response.Content.ReadAsStringAsync();
            var packages = JsonSerializer.Deserialize<long[]>(content);
            if (packages == null)
            {
                throw new Exception("更新包名称不是数字");
            }
            return packages;
        }

        private static async Task<PackageModel> GetNewPackage(long version)
        {
            var url = Constant.Host + "release/package.json";
            var response = await _client.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException("查找更新失败", null);
            }
            var content = await response.Content.ReadAsStringAsync();
            var package = Newtonsoft.Json.JsonConvert.DeserializeObject<PackageModel>(content);
            if (package == null)
            {
                throw new Exception("更新包信息获取失败");
            }
            return package;
        }

        private static async Task DownloadPackage(PackageModel package)
        {
            // The zip is named by the remote version, for example V1.2.0.3.zip. FindLocalPackages
            // later parses that name back into a number, so the version string must suit
            // ToLongVersion.
            var packageName = Path.Combine(Constant.DownloadDirectory, package.Version + ".zip");
            var response = await _client.GetAsync(package.Url);
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException("下载更新失败", null);
            }
            using Stream fs = await response.Content.ReadAsStreamAsync();
            using var outputStream = new FileStream(packageName, FileMode.Create, FileAccess.Write);
            fs.CopyTo(outputStream);
        }

    }
}
