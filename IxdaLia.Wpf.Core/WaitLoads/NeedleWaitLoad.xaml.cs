/*
 * WPF user control code-behind with no logic beyond loading its XAML markup.
 */
using System.Windows.Controls;

namespace IxdaLia.Wpf.Core.WaitLoads;

/// <summary>
/// NeedleWaitLoad.xaml 的交互逻辑
/// </summary>
public partial class NeedleWaitLoad : UserControl
{
    public NeedleWaitLoad()
    {
        InitializeComponent();
    }
}
