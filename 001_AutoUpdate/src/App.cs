/*
 * Makes a second running copy shut down at startup, first warning that a download is in progress
 * when it got arguments and packageinfo.json is absent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace AutoUpdate;

/// <summary>
/// App.xaml 的交互逻辑
/// </summary>
public partial class App:Application
{
    public App()
    {
        if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
        {
            if (Environment.GetCommandLineArgs().Length > 1&&!File.Exists("packageinfo.json"))
            {
                MessageBox.Show("最新版本下载中，请稍候进行升级！","提示");
            }
            Application.Current.Shutdown();
        }
    }
}
