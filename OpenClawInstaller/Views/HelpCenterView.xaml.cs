/*
 * Code-behind for a user control that just loads its XAML content at construction.
 */
using System.Windows.Controls;

namespace OpenClawInstaller.Views
{
    /// <summary>
    /// HelpCenterView.xaml 的交互逻辑
    /// </summary>
    public partial class HelpCenterView : UserControl
    {
        public HelpCenterView()
        {
            InitializeComponent();
        }
    }
}
