/*
 * Code-behind for a window whose constructor only loads its XAML-defined content and layout.
 */
using System.Windows;

namespace OpenClawInstaller.Views.Windows
{
    /// <summary>
    /// 弹框窗口（AppConstants.DialogWindowName），标题取自对话框的视图模型
    /// </summary>
    public partial class DefaultDialogWindow : Window
    {
        public DefaultDialogWindow()
        {
            InitializeComponent();
        }
    }
}
