/*
 * Shows a new version and its update notes in a modal window and reports whether the user
 * accepted. In forced mode the user cannot decline.
 */
using System.Windows;

namespace AutoUpdate;

/// <summary>
/// 更新提示框：显示新版本号与更新内容，询问用户是否更新
/// </summary>
public partial class CustomMessageBox : Window
{
    private readonly bool _isForce;

    public CustomMessageBox(string version, string content, bool isForce)
    {
        InitializeComponent();
        _isForce = isForce;
        txbVersion.Text = $"发现新版本：{version}";
        txbContent.Text = content;
        if (isForce)
        {
            btnCancel.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// 以对话框显示，选择更新（或强制更新）时返回 OK，否则返回 Cancel
    /// </summary>
    public MessageBoxResult ShowDialogCustom()
    {
        // In forced mode this gives OK however the window was closed. Otherwise only the OK
        // button, which sets DialogResult to true, gives OK.
        return ShowDialog() == true || _isForce ? MessageBoxResult.OK : MessageBoxResult.Cancel;
    }

    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
