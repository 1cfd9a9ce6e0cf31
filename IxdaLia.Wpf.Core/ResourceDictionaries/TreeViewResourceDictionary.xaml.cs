/*
 * Toggles a TreeViewItem's expansion when it is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxdaLia.Wpf.Atom.Extensions;

namespace IxdaLia.Wpf.Core.ResourceDictionaries;

/// <summary>
/// 基础样式ResourceDictionaries
/// </summary>
public partial class TreeViewResourceDictionary
{
    /// <summary>
    ///     选中项折叠展开
    /// </summary>
    public void TreeViewItem_MouseUp(object sender, MouseEventArgs e)
    {
        e.Handled = true;
        if (sender is DependencyObject d)
        {
            var tvi = d.GetVisualAncestor<TreeViewItem>();
            // Items without children are left as they are. Marking the event handled keeps later
            // handlers from acting on the same click.
            if (tvi.HasItems) tvi.IsExpanded = !tvi.IsExpanded;
        }
    }
}
