/*
 * Turns the view model's DialogMessage on and off as the pointer moves over the view. Entering the
 * element sets IsEnable to false and leaving sets it back to true. The value is written on
 * whatever IDialogMessage the DataContext holds when each event fires.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace IxdaLia.Wpf.Core.Interactions;

/// <summary>
///     鼠标在View内时禁用DialogMessage
/// </summary>
public class DialogMessageBehavior : Behavior<FrameworkElement>
{
    /// <summary>
    ///     离开View时启用DialogMessage
    /// </summary>
    private void AssociatedObject_MouseLeave(object sender, MouseEventArgs e)
    {
        e.Handled = true;
        // Nothing happens when the DataContext is not an IDialogMessage or its DialogMessage is
        // null. If the DataContext changes while the pointer is inside, the earlier object stays
        // disabled.
        if (AssociatedObject.DataContext is IDialogMessage d)
            if (d.DialogMessage != null)
                d.DialogMessage.IsEnable = true;
    }

    /// <summary>
    ///     进入View时禁用DialogMessage
    /// </summary>
    private void AssociatedObject_MouseEnter(object sender, MouseEventArgs e)
    {
        e.Handled = true;
        if (AssociatedObject.DataContext is IDialogMessage d)
            if (d.DialogMessage != null)
                d.DialogMessage.IsEnable = false;
    }

    #region Methods

    protected override void OnAttached()
    {
        //绑定鼠标事件
        AssociatedObject.MouseEnter += AssociatedObject_MouseEnter;
        AssociatedObject.MouseLeave += AssociatedObject_MouseLeave;
        base.OnAttached();
    }


    protected override void OnDetaching()
    {
        // Both handlers are removed, so a detach while the pointer is inside leaves IsEnable
        // false.
        AssociatedObject.MouseEnter -= AssociatedObject_MouseEnter;
        AssociatedObject.MouseLeave -= AssociatedObject_MouseLeave;
        base.OnDetaching();
    }

    #endregion
}
