/*
 * Installs downloaded update zips at startup or, when none is waiting, hides itself and hands off
 * to the downloader. The constructor first copies leftover Update* files from the unzip folder
 * next to the program, then looks for zips newer than the recorded version. Once the user agrees,
 * two named processes are stopped and the Loaded handler runs DoUpdate. DoUpdate extracts all
 * packages in version order into one folder, backs up the files they replace, overwrites those
 * files and restores from the backup on failure. On success it records the new version and clears
 * the download and backup folders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;

namespace Update
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Full paths of downloaded zips whose version is above the local one, sorted ascending by
        /// version.
        /// </summary>
        private List<string> _needUpdatePackages;
        /// <summary>
        /// Taken from the newest package's file name during extraction and written to the version
        /// file after every file is replaced.
        /// </summary>
        private string _updatingVersion = "";

        /// <summary>
        /// Program-folder paths overwritten so far, in order, so that a rollback restores only what
        /// was replaced.
        /// </summary>
        private readonly List<string> _coveredFiles = new();
        public MainWindow()
        {
            // UpdateFiles leaves paths containing Update.exe in the unzip folder. Here the
            // top-level Update* files are copied next to the program, and then the folder is
            // removed.
            var dir = Path.Combine(Environment.CurrentDirectory, "更新", "解压");
            if (Directory.Exists(dir))
            {
                var files = Directory.GetFiles(dir, "Update*", SearchOption.TopDirectoryOnly);
                for (int i = 0; i < files.Length; i++)
                {
                    File.Copy(files[i], Path.Combine(Environment.CurrentDirectory, Path.GetFileName(files[i])), true);
                }
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
            // Makes code-page encodings such as GB2312 available, which extraction uses to decode
            // entry names.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var version = Constant.ToLongVersion(Constant.Config.Version);
            _needUpdatePackages = FindLocalPackages(version);
            if (_needUpdatePackages.Count > 0)
            {
                var result = MessageBox.Show("发现新的版本，请问是否更新！", "新版本提示：", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
                if (result != MessageBoxResult.OK)
                {
                    // Declining ends the process without installing, and the zips stay in the
                    // download folder for the next start.
                    Environment.Exit(0);
                    return;
                }

                // Stops the two named processes before any file is replaced; MainWindow_Loaded
                // starts both again afterwards.
                Process.GetProcessesByName("LocalService").ToList().ForEach(p => p.Kill());
                Process.GetProcessesByName("syrenor").ToList().ForEach(p => p.Kill());
                InitializeComponent();
                this.Loaded += MainWindow_Loaded;
            }
            else
            {
                this.Hide();
                // No package is waiting, so the window stays hidden while the downloader checks
                // for a newer version and then exits the process itself.
                Downloader.FindPackagesAndDownload(version);

            }
        }

        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            await Task.Delay(200);
            await DoUpdate();
            // The processes are restarted whether the update succeeded, found nothing to copy or
            // was rolled back.
            Process.Start(new ProcessStartInfo("LocalService.exe") { UseShellExecute = false });
            Process.Start(new ProcessStartInfo("syrenor.exe") { UseShellExecute = false });
            Environment.Exit(0);
        }

        /// <summary>
        /// 查找包
        /// </summary>
        /// <param name="version"></param>
        private List<string> FindLocalPackages(long version)
        {
            List<string> packages = new();

            var files = Directory.GetFiles(Constant.DownloadDirectory, "*.zip", SearchOption.TopDirectoryOnly);
            for (int i = 0; i < files.Length; i++)
            {
                // A zip counts when its name parses to a version above the local one, for example
                // V1.0.0.3.zip against V1.0.0.2. Older or equal zips are deleted, and a name that
                // ToLongVersion cannot parse throws from the constructor.
                if (Constant.ToLongVersion(Path.GetFileNameWithoutExtension(files[i])) > version)
                {
                    packages.Add(files[i]);
                }
                else
                {
                    File.Delete(files[i]);
                }
            }
            packages.Sort((a, b) => Constant.ToLongVersion(Path.GetFileNameWithoutExtension(a)).CompareTo(Constant.ToLongVersion(Path.GetFileNameWithoutExtension(b))));
            return packages;
        }

        private async Task DoUpdate()
        {
            //解压
            await UnzipAllPackages();
            //运行前压缩检查
            string[] updateFiles = Directory.GetFiles(Constant.UnzipDirectory, "*", SearchOption.AllDirectories);

            // An empty extraction leaves nothing to replace, so the version file and download
            // folder stay as they are.
            if (updateFiles.Length == 0)
            {
                return;
            }
            //备份
            if (Directory.Exists(Constant.BackupDirectory))
            {
                // The backup folder is recreated empty, so it holds only this run's originals,
                // which RollbackFiles copies back.
                Directory.Delete(Constant.BackupDirectory, true);
            }
            Directory.CreateDirectory(Constant.BackupDirectory);

            var isBackupSuccess = await BackupFiles(updateFiles);
            if (!isBackupSuccess)
            {
                // Backup runs before any overwrite, so discarding the partial backup is enough
                // when a copy fails.
                if (Directory.Exists(Constant.BackupDirectory))
                {
                    Directory.Delete(Constant.BackupDirectory, true);
                }
                return;
            }

            //更新
            var isUpdateSuccess = await UpdateFiles(updateFiles);
            if (!isUpdateSuccess)
            {
                // Restores overwritten files from the backup. The early return skips the version
                // write and folder cleanup, so the same zips are found again on the next start.
                await RollbackFiles();
                return;
            }


            // Records the newest package's file name, for example V1.2.0.3. The relaxed encoder
            // writes non-ASCII characters unescaped.
            Constant.Config.Version = _updatingVersion;
            File.WriteAllText("uppackage.json", JsonSerializer.Serialize(Constant.Config, new JsonSerializerOptions()
            {
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            }));
            await Task.Delay(200);

            //删除更新文件夹
            if (Directory.Exists(Constant.DownloadDirectory))
            {
                // Downloaded zips are removed only after success; the Constant static constructor
                // recreates the folder on the next start.
                Directory.Delete(Constant.DownloadDirectory, true);
            }
            if (Directory.Exists(Constant.BackupDirectory))
            {
                Directory.Delete(Constant.BackupDirectory, true);
            }
        }

        private async Task UnzipAllPackages()
        {
            _needUpdatePackages.Sort((a, b) => Constant.ToLongVersion(Path.GetFileNameWithoutExtension(a)).CompareTo(Constant.ToLongVersion(Path.GetFileNameWithoutExtension(b))));
            progUpdate.Maximum = _needUpdatePackages.Count;
            //解压
            for (int i = 0; i < _needUpdatePackages.Count; i++)
            {
                txbUpdate.Text = $"正在计算，第{i + 1}个，共{_needUpdatePackages.Count}个";

                progUpdate.Value = i;
                await Task.Delay(30);

                // The unzip folder is emptied once, before the first package, so leftovers from an
                // earlier run are not installed while later packages still add their files on top.
                if (i == 0 && Directory.Exists(Constant.UnzipDirectory))
                {
                    Directory.Delete(Constant.UnzipDirectory, true);
                }
                ZipFile.ExtractToDirectory(_needUpdatePackages[i], Constant.UnzipDirectory, Encoding.GetEncoding("GB2312"), true);
            }
            progUpdate.Value = _needUpdatePackages.Count;

            //修改本地版本标记
            var updateVersion = Path.GetFileNameWithoutExtension(_needUpdatePackages.Last());
            if (!string.IsNullOrWhiteSpace(updateVersion))
            {
                _updatingVersion = updateVersion;
            }
            else
            {
                _ = MessageBox.Show("更新失败，请联系软件供应商。\r\n错误代码:0001", "错误");
                return;
            }

            await Task.Delay(30);
        }

        private async Task<bool> BackupFiles(string[] files)
        {
            progUpdate.Maximum = files.Length;

            for (int i = 0; i < files.Length; i++)
            {
                txbUpdate.Text = $"正在备份旧文件，第{i + 1}个，共{files.Length}个";

                progUpdate.Value = i;
                // Strips the unzip-folder prefix to get a relative path, for example
                // <unzip>\bin\a.dll becomes bin\a.dll. That path is then rooted at both the
                // program folder and the backup folder.
                var subPath = files[i].Substring(Constant.UnzipDirectory.Length);
                if (subPath[0] == '\\')
                {
                    subPath = subPath.Substring(1);
                }
                var sourceFile = Path.Combine(Environment.CurrentDirectory, subPath);
                var dstFile = Path.Combine(Constant.BackupDirectory, subPath);
                var dstPath = Path.GetDirectoryName(dstFile);
                if (!Directory.Exists(dstPath))
                {
                    Directory.CreateDirectory(dstPath);
                }
                // A file new to the program folder has no original, so nothing is backed up for
                // it.
                if (File.Exists(sourceFile))
                {
                    try
                    {
                        File.Copy(sourceFile, dstFile, true);
                    }
                    catch (Exception e)
                    {
                        _ = MessageBox.Show(dstFile.Substring(Environment.CurrentDirectory.Length) + "文件备份失败，建议手动更新", "错误");
                        return false;
                    }
                    await Task.Delay(30);
                }
            }
            progUpdate.Value = files.Length;
            await Task.Delay(30);
            return true;
        }

        private async Task<bool> UpdateFiles(string[] files)
        {
            for (int i = 0; i < files.Length; i++)
            {
                txbUpdate.Text = $"正在更新文件，第{i + 1}个，共{files.Length}个";

                progUpdate.Value = i;
                // Paths containing Update.exe are not copied and stay in the unzip folder; the
                // constructor places Update* files on a later start.
                if (!files[i].Contains("Update.exe"))
                {
                    var subPath = files[i].Substring(Constant.UnzipDirectory.Length);
                    if (subPath[0] == '\\')
                    {
                        subPath = subPath.Substring(1);
                    }
                    var dstFile = Path.Combine(Environment.CurrentDirectory, subPath);
                    var dstPath = Path.GetDirectoryName(dstFile);
                    if (!Directory.Exists(dstPath))
                    {
                        Directory.CreateDirectory(dstPath);
                    }

                    try
                    {
                        File.Copy(files[i], dstFile, true);
                        // Each extracted file is deleted right after its copy, so after a full
                        // pass only the skipped files remain in the unzip folder.
                        File.Delete(files[i]);
                    }
                    catch
                    {
                        _ = MessageBox.Show("更新失败，" + dstFile.Substring(Environment.CurrentDirectory.Length) + "无法被替换，即将回滚更新", "错误");
                        return false;
                    }
                    // Added only after a successful copy, so the file that failed to copy is not
                    // part of the rollback.
                    _coveredFiles.Add(dstFile);
                    await Task.Delay(30);
                }
            }
            progUpdate.Value = files.Length;
            await Task.Delay(30);
            return true;
        }

        private async Task RollbackFiles()
        {
            txbUpdate.Text = "更新失败，即将回滚更新";
            await Task.Delay(500);
            // Walks backwards, newest replacement first. A failed restore shows a message, and the
            // loop carries on with the remaining files.
            for (int i = _coveredFiles.Count - 1; i >= 0; i--)
            {
                txbUpdate.Text = $"更新失败，正在回滚更新，第{i}个，共{_coveredFiles.Count}个";

                progUpdate.Value = i;
                // Turns the program-folder path back into a relative path to find the same file
                // under the backup folder.
                var subPath = _coveredFiles[i].Substring(Environment.CurrentDirectory.Length);
                if (subPath[0] == '\\')
                {
                    subPath = subPath.Substring(1);
                }
                var sourceFile = Path.Combine(Constant.BackupDirectory, subPath);
                try
                {
                    File.Copy(sourceFile, _coveredFiles[i], true);
                }
                catch (Exception e)
                {
                    _ = MessageBox.Show("回滚失败", "错误");
                }
                await Task.Delay(30);
            }
        }
    }
}
