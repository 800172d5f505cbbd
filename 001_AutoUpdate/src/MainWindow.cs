/*
 * Installs downloaded update zips. On construction it copies any Update* files left in the extract
 * folder into the application folder, then looks for zips newer than the recorded version. If some
 * exist and the user confirms, it kills LocalService and syrenor and shows the window. Once
 * loaded, it extracts every zip in version order into one folder, backs up the files they replace,
 * copies the new files in and restarts both programs. If none exist, the window stays hidden and
 * Downloader fetches a newer package for a later run. _coveredFiles lets a failed copy be undone
 * from the backup.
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

namespace AutoUpdate;

/// <summary>
/// MainWindow.xaml 的交互逻辑
/// </summary>
public partial class MainWindow :Window
{
    private string _updatingVersion = "";
    /// <summary>
    /// Target paths overwritten so far in this run, in copy order; RollbackFiles walks it
    /// backwards.
    /// </summary>
    private readonly List<string> _coveredFiles = new List<string>();
    /// <summary>
    /// Full paths of downloaded zips newer than the installed version.
    /// </summary>
    private List<string> _needUpdatePackages;
    public MainWindow()
    {
        // This path is built without touching Constant. Top-level Update* files left from the
        // previous extraction overwrite their copies in the application folder before the whole
        // extract folder is deleted.
        var packageInFileDir = Path.Combine(Environment.CurrentDirectory, "更新", "解压");
        if (Directory.Exists(packageInFileDir))
        {
            var selfUpdateFiles = Directory.GetFiles(packageInFileDir, "Update*", SearchOption.TopDirectoryOnly);
            for (int i = 0; i < selfUpdateFiles.Length; i++)
            {
                File.Copy(selfUpdateFiles[i],Path.Combine(Environment.CurrentDirectory,Path.GetFileName(selfUpdateFiles[i])),true);
            }
            if (Directory.Exists(packageInFileDir))
            {
                Directory.Delete(packageInFileDir, true);
            }
        }
        //注册编码对象，防止因为不支持GB2312导致解压出错
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        //先寻找本地更新包
        long version = Constant.ToLongVersion(Constant.Config.Version);
        // Also deletes zips whose version is not above the installed one.
        _needUpdatePackages = FindLocalPackages(version);
        if (_needUpdatePackages.Count > 0)
        {
            //寻找到了本地更新包，询问用户是否要更新
            var packageInfo = Constant.PackageInfo;
            // The dialog shows version, notes and force flag from packageinfo.json; anything but
            // OK exits before any file changes.
            var result=new CustomMessageBox(packageInfo.Version, packageInfo.Content, packageInfo.IsForce)
            {
                Topmost = true
            }.ShowDialogCustom();
            if (result != MessageBoxResult.OK)
            {
                Environment.Exit(0);
                return;
            }
            //停止各个程序
            Process.GetProcessesByName("LocalService").ToList().ForEach(p=>p.Kill());
            Process.GetProcessesByName("syrenor").ToList().ForEach(p => p.Kill());

            // InitializeComponent runs only on this path, so progUpdate and txbUpdate exist only
            // when an update will run.
            InitializeComponent();

            Loaded += MainWindow_Loaded;
            return;
        }
        else
        {
            // FindPackagesAndDownload returns here once its first request is pending and later
            // exits the process itself.
            Hide();
            //如果没有更新包了，则可以获取线上更新包
            Downloader.FindPackagesAndDownload(version);
        }
    }

    private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // Yields 200 ms after Loaded before DoUpdate, which runs on the UI thread and refreshes
        // the progress controls between awaits.
        await Task.Delay(200);
        await DoUpdate();
        //更新完毕，重新启动各个程序
        Process.Start(new ProcessStartInfo("LocalService.exe") {UseShellExecute=false });
        Process.Start(new ProcessStartInfo("syrenor.exe") { UseShellExecute = false });
        Environment.Exit(0);
    }

    private List<string> FindLocalPackages(long version)
    {
        // Every zip name must parse as a version, e.g. V1.0.0.2.zip; any other name makes
        // ToLongVersion throw inside the constructor.
        var files = Directory.GetFiles(Constant.DownloadDirectory, "*.zip", SearchOption.TopDirectoryOnly);
        List<string> list = new List<string>();
        for (int i = 0; i < files.Length; i++)
        {
            if (Constant.ToLongVersion(Path.GetFileNameWithoutExtension(files[i])) <= version)
            {
                File.Delete(files[i]);
                continue;
            }
            list.Add(files[i]);
        }
        list.Sort((a, b) => Constant.ToLongVersion(Path.GetFileNameWithoutExtension(a)).CompareTo(Constant.ToLongVersion(Path.GetFileNameWithoutExtension(b))));
        return list;
    }
    #region 更新

    private async Task DoUpdate()
    {
        //下载更新包完毕，解压所有更新包
        await UnzipAllPackages();
        // Holds the merged result of all zips, with later versions having overwritten earlier
        // files of the same path.
        var updateFiles = Directory.GetFiles(Constant.UnzipDirectory, "*", SearchOption.AllDirectories);
        // With nothing extracted, the version file and the downloads stay as they are, so the same
        // zips are found again next run.
        if (updateFiles.Length == 0)
        {
            return;
        }

        // The backup folder is emptied first, so it holds only this run's originals.
        if (Directory.Exists(Constant.BackupDirectory))
            Directory.Delete(Constant.BackupDirectory,true);
        Directory.CreateDirectory(Constant.BackupDirectory);
        //先备份旧文件
        if (!await BackupFiles(updateFiles))
        {
            // A failed backup stops before any file is replaced, so only the partial backup is
            // removed.
            if (Directory.Exists(Constant.BackupDirectory))
                Directory.Delete(Constant.BackupDirectory,true);
            return;
        }
        //更新旧文件（此处开始出错则会回退更新）
        if (!await UpdateFiles(updateFiles))
        {
            // The version file is not written after a rollback, so the same zips are offered again
            // on the next run.
            await RollbackFiles();
            return;
        }

        //写入版本文件
        Constant.Config.Version = _updatingVersion;
        File.WriteAllText("uppackage.json",JsonSerializer.Serialize(Constant.Config,new JsonSerializerOptions() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));

        // Removing packageinfo.json and the downloads means the next run finds no local zip and
        // checks online instead.
        File.Delete("packageinfo.json");
        await Task.Delay(200);

        //删除下载文件
        if (Directory.Exists(Constant.DownloadDirectory))
            Directory.Delete(Constant.DownloadDirectory, true);
        //删除备份文件
        if (Directory.Exists(Constant.BackupDirectory))
            Directory.Delete(Constant.BackupDirectory, true);
    }
    /// <summary>
    /// 解压所有更新包
    /// </summary>
    /// <returns></returns>
    private async Task UnzipAllPackages()
    {
        // Ascending order together with overwrite on lets newer packages replace files from older
        // ones in the shared folder.
        _needUpdatePackages.Sort((a, b) => Constant.ToLongVersion(Path.GetFileNameWithoutExtension(a)).CompareTo(Constant.ToLongVersion(Path.GetFileNameWithoutExtension(b))));
        progUpdate.Maximum = _needUpdatePackages.Count;
        for (int i = 0; i < _needUpdatePackages.Count; i++)
        {
            txbUpdate.Text = $"正在计算，第{i+1}个，共{_needUpdatePackages.Count}个";
            progUpdate.Value = i;
            await Task.Delay(30);
            // Only before the first package are leftovers from earlier runs cleared.
            if (i == 0 && Directory.Exists(Constant.UnzipDirectory)) Directory.Delete(Constant.UnzipDirectory, true);
            // Entry names are decoded as GB2312, which works only because the code-page provider
            // was registered in the constructor.
            ZipFile.ExtractToDirectory(_needUpdatePackages[i], Constant.UnzipDirectory, Encoding.GetEncoding("GB2312"), true);
        }
        progUpdate.Value = _needUpdatePackages.Count;
        // The list is never empty here, because the window is built only when FindLocalPackages
        // found zips.
        var updateVersion = Path.GetFileNameWithoutExtension(_needUpdatePackages.Last());
        if (!string.IsNullOrWhiteSpace(updateVersion))
        {
            _updatingVersion = updateVersion;
        }
        else
        {
            MessageBox.Show("更新失败，请联系软件供应商。\r\n错误代码:0001","错误");
            return;
        }
        await Task.Delay(30);
    }
    /// <summary>
    /// 备份解压后的文件列表到备份文件夹
    /// </summary>
    /// <param name="files">要替换的文件列表</param>
    /// <returns></returns>
    private async Task<bool> BackupFiles(string[] files)
    {
        progUpdate.Maximum = files.Length;
        for (int i = 0; i < files.Length; i++)
        {
            txbUpdate.Text = $"正在备份旧文件，第{i+1}个，共{files.Length}个";
            progUpdate.Value = i;
            // Cutting the extract-folder prefix gives the path relative to it, e.g. bin\a.dll,
            // which is then mapped onto both the application folder and the backup folder.
            var relativePath = files[i].Substring(Constant.UnzipDirectory.Length);
            if (relativePath[0] == '\\') relativePath = relativePath.Substring(1);
            var oldPath = Path.Combine(Environment.CurrentDirectory, relativePath);
            var newPath = Path.Combine(Constant.BackupDirectory, relativePath);
            var folderPath = Path.GetDirectoryName(newPath);
            if(!Directory.Exists(folderPath)) Directory.CreateDirectory(folderPath!);
            // Files new in the package have no original to back up; a single copy error stops the
            // whole backup.
            if (File.Exists(oldPath))
            {
                try
                {
                    File.Copy(oldPath, newPath,true);
                }
                catch (Exception)
                {
                    MessageBox.Show(newPath.Substring(Environment.CurrentDirectory.Length) + "文件备份失败，建议手动更新", "错误");
                    return false;
                }
                await Task.Delay(30);
            }
        }

        progUpdate.Value = files.Length;
        await Task.Delay(30);
        return true;
    }

    /// <summary>
    /// 使用已解压的包替换文件
    /// </summary>
    /// <returns></returns> 
    private async Task<bool> UpdateFiles(string[] files)
    {
        for (int i = 0; i < files.Length; i++)
        {
            txbUpdate.Text = $"正在更新文件，第{i + 1}个，共{files.Length}个";
            progUpdate.Value = i;
            // Any path containing AutoUpdate is left in the extract folder and is neither copied
            // nor recorded.
            if (files[i].Contains("AutoUpdate"))
            {
                continue;
            }
            var relativePath = files[i].Substring(Constant.UnzipDirectory.Length);
            if (relativePath[0] == '\\') relativePath = relativePath.Substring(1);
            var oldPath = Path.Combine(Environment.CurrentDirectory, relativePath);
            var folderPath = Path.GetDirectoryName(oldPath);
            if (!Directory.Exists(folderPath)) Directory.CreateDirectory(folderPath!);
            try
            {
                // A path is recorded in _coveredFiles only after both the copy and the delete from
                // the extract folder succeed.
                File.Copy(files[i], oldPath, true);
                File.Delete(files[i]);
            }
            catch
            {
                // The first failure stops the loop, and DoUpdate then calls RollbackFiles.
                MessageBox.Show("更新失败，" + oldPath.Substring(Environment.CurrentDirectory.Length) + "无法被替换，即将回滚更新", "错误");
                return false;
            }
            _coveredFiles.Add(oldPath);
            await Task.Delay(30);
        }
        progUpdate.Value = files.Length;
        await Task.Delay(30);
        return true;
    }
    /// <summary>
    /// 回退文件操作
    /// </summary>
    /// <returns></returns>
    private async Task RollbackFiles()
    {
        txbUpdate.Text = "更新失败，即将回滚更新";
        await Task.Delay(500);
        // Goes newest-first, restoring each recorded target from its backup; a failed restore
        // shows a message and the loop continues.
        for (int i = _coveredFiles.Count - 1; i >= 0; i--)
        {
            txbUpdate.Text = $"更新失败，正在回滚更新，第{i}个，共{_coveredFiles.Count}个";
            progUpdate.Value = i;
            // Recorded paths begin with the current directory, so cutting that prefix yields the
            // same relative path used in BackupFiles.
            var relativePath = _coveredFiles[i].Substring(Environment.CurrentDirectory.Length);
            if (relativePath[0] == '\\') relativePath = relativePath.Substring(1);
            var backup = Path.Combine(Constant.BackupDirectory, relativePath);
            try
            {
                File.Copy(backup, _coveredFiles[i], true);
            }
            catch (Exception)
            {
                MessageBox.Show("回滚失败", "错误");
            }
            await Task.Delay(30);
        }
    }
    #endregion
}
