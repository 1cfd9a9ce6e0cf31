/*
 * Code-behind for a user control whose constructor does nothing besides loading the markup-defined
 * content.
 */
using System.Windows.Controls;

namespace OpenClawInstaller.Views
{
    /// <summary>
    /// ConfirmBeforeStartView.xaml 的交互逻辑
    /// </summary>
    public partial class ConfirmBeforeStartView : UserControl
    {
        public ConfirmBeforeStartView()
        {
            InitializeComponent();
        }
    }
}
