/*
 * The constructor builds the control's content from XAML through the generated
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace IxdaLia.Wpf.Core.WaitLoads;

/// <summary>
/// VerticalLineWaitLoad.xaml 的交互逻辑
/// </summary>
public partial class VerticalLineWaitLoad : UserControl
{
    public VerticalLineWaitLoad()
    {
        InitializeComponent();
    }
}
