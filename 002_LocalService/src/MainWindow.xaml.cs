/*
 * The main window cancels every close request and hides itself instead, so the same instance stays
 * alive; it also nests two empty classes.
 */
using System.ComponentModel;
using System.Windows;

namespace LocalService
{
    /// <summary>
    /// 主窗口；关闭时只隐藏，托盘菜单可再打开
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling keeps the window instance usable, because a closed WPF window cannot be
            // shown again.
            e.Cancel = true;
            Hide();
        }

        /// <summary>
        /// gRPC 服务实现（由容器创建）
        /// </summary>
        public class GrpcImpl
        {
        }

        /// <summary>
        /// 餐台 gRPC 服务实现（由容器创建）
        /// </summary>
        public class DiningTableGrpcImpl
        {
        }
    }
}
