/*
 * Plain WPF user control whose constructor just loads its XAML.
 */
using System.Windows.Controls;

namespace IxdaLia.Wpf.Core.WaitLoads;

/// <summary>
/// PointWaitLoad.xaml 的交互逻辑
/// </summary>
public partial class PointWaitLoad : UserControl
{
    public PointWaitLoad()
    {
        InitializeComponent();
    }
}
