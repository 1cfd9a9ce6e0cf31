/*
 * Code-behind only: the control's content is built from its XAML markup when it is constructed.
 */
using System.Windows.Controls;

namespace IxdaLia.Wpf.Core.WaitLoads;

/// <summary>
/// PointHorizonLineWaitLoad.xaml 的交互逻辑
/// </summary>
public partial class PointHorizonLineWaitLoad : UserControl
{
    public PointHorizonLineWaitLoad()
    {
        InitializeComponent();
    }
}
