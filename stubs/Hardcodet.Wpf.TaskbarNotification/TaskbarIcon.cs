// Stand-in for the Hardcodet.NotifyIcon.Wpf tray icon (not served by the registry): a plain element
// carrying the ContextMenu that App.xaml declares, so App.xaml loads; it shows no icon in the tray.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// 托盘图标（替身）
    /// </summary>
    public class TaskbarIcon : FrameworkElement
    {
    }
}
