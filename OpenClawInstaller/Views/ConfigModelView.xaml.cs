/*
 * Code-behind for a user control whose constructor only loads its XAML-declared content.
 */
using System.Windows.Controls;

namespace OpenClawInstaller.Views
{
    /// <summary>
    /// ConfigModelView.xaml 的交互逻辑
    /// </summary>
    public partial class ConfigModelView : UserControl
    {
        public ConfigModelView()
        {
            InitializeComponent();
        }
    }
}
