using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using IxdaLia.Wpf.Atom.Attaches;
using Microsoft.Xaml.Behaviors;

namespace IxdaLia.Wpf.Core.Interactions
{
    public class EnterKeyTextBoxBehavior : Behavior<TextBoxBase>
    {
        /// <summary>
        /// One KeyBinding per behavior instance, added on attach and removed on detach.
        /// </summary>
        private KeyBinding _enterKeyBinding = new() { Key = Key.Return };

        protected override void OnAttached()
        {
            base.OnAttached();

            // Command and parameter bind to the attached properties on the nearest TextBoxBase
            // ancestor, so the target text box supplies the command to run on Return. The paths name
            // the properties themselves: a "(MyAttachProperty.Command)" string does not resolve in code.
            BindingOperations.SetBinding(_enterKeyBinding, InputBinding.CommandProperty,
                new Binding
                {
                    Path = new PropertyPath(MyAttachProperty.CommandProperty),
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor,
                        typeof(TextBoxBase), 1)
                });


            BindingOperations.SetBinding(_enterKeyBinding, InputBinding.CommandParameterProperty,
                new Binding
                {
                    Path = new PropertyPath(MyAttachProperty.CommandParameterProperty),
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor,
                        typeof(TextBoxBase), 1)
                });

            AssociatedObject.InputBindings.Add(_enterKeyBinding);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Removes the same instance that was added, leaving other input bindings intact.
            AssociatedObject.InputBindings.Remove(_enterKeyBinding);
        }
    }
}
