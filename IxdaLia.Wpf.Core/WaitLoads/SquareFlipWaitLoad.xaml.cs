/*
 * Holds no state or logic, and everything visible is defined in its XAML markup.
 */
using System.Windows.Controls;

namespace IxdaLia.Wpf.Core.WaitLoads;

/// <summary>
/// SquareFlipWaitLoad.xaml 的交互逻辑
/// </summary>
public partial class SquareFlipWaitLoad : UserControl
{
    public SquareFlipWaitLoad()
    {
        InitializeComponent();
    }
}
