/*
 * Passes key-up events to a hot-key view model. On each KeyUp, if the element's DataContext
 * implements one of the two IHotKey forms, Fill receives the event args and the event is marked
 * handled. Otherwise the event continues unchanged.
 */
using System.Windows;
using System.Windows.Input;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Utils.HotKey.Global;
using IxdaLia.Wpf.Atom.Utils.HotKey;
using Microsoft.Xaml.Behaviors;

namespace IxdaLia.Wpf.Core.Interactions
{
    public class LoadKeyBoardDataBehavior : Behavior<FrameworkElement>
    {
        private void AssociatedObject_KeyUp(object sender, KeyEventArgs e)
        {
            if (sender is FrameworkElement fe)
            {
                // The WPF Key/ModifierKeys form is tested first. The CustomKeys form is used only
                // when that test fails, so a DataContext implementing both is filled once.
                if (fe.DataContext is IHotKey<Key, ModifierKeys> wpfHotKey)
                {
                    wpfHotKey.Fill(e);
                    // Handled is set only after a match, leaving unmatched keys free for other
                    // handlers.
                    e.Handled = true;
                }
                else if (fe.DataContext is IHotKey<CustomKeys, CustomModifierKeys> customHotKey)
                {
                    customHotKey.Fill(e);
                    e.Handled = true;
                }
            }
        }


        #region Methods

        protected override void OnAttached()
        {
            AssociatedObject.KeyUp += AssociatedObject_KeyUp;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.KeyUp -= AssociatedObject_KeyUp;
            base.OnDetaching();
        }

        #endregion
    }
}
