/*
 * Code-behind for a user control; its constructor only builds the UI declared in the matching
 * XAML.
 */
using System.Windows.Controls;

namespace OpenClawInstaller.Views
{
    /// <summary>
    /// ConfirmBeforeSelectFreeView.xaml 的交互逻辑
    /// </summary>
    public partial class ConfirmBeforeSelectFreeView : UserControl
    {
        public ConfirmBeforeSelectFreeView()
        {
            InitializeComponent();
        }
    }
}
