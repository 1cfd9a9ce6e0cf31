/*
 * Keeps a ListBox's newly selected item in view by scrolling to it after the selection changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using IxdaLia.Wpf.Atom.Extensions;

namespace IxdaLia.Wpf.Core.ResourceDictionaries;

/// <summary>
/// 基础样式ResourceDictionaries
/// </summary>
public partial class ListBoxResourceDictionary
{
    /// <summary>
    ///     set listbox scroll position
    /// </summary>
    public void ListBox_SelectionChanged_ScrollIntoView(object sender, SelectionChangedEventArgs e)
    {
        e.Handled = true;
        // Scrolling is queued at Loaded priority so it runs after pending layout. The lambda reads
        // SelectedItem when it runs, and a null selection queues nothing.
        if (sender is ListBox l)
            if (l.SelectedItem != null)
                l.Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                    new Action(() => { l.ScrollIntoView(l.SelectedItem); }));
    }
}
