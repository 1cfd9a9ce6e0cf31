// Stand-in for Prism 8's Prism.Commands (not served here): DelegateCommand with ObservesProperty, and DelegateCommand<T>.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// Command over an action, with an optional condition that is checked again when an observed property changes.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _executeMethod;
        private readonly Func<bool> _canExecuteMethod;
        private readonly SynchronizationContext? _context = SynchronizationContext.Current;

        public DelegateCommand(Action executeMethod)
            : this(executeMethod, () => true)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter) => _canExecuteMethod();

        public void Execute(object? parameter) => _executeMethod();

        /// <summary>
        /// Raises CanExecuteChanged on the thread that created the command.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null)
            {
                return;
            }
            if (_context != null && _context != SynchronizationContext.Current)
            {
                _context.Post(_ => handler(this, EventArgs.Empty), null);
            }
            else
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Re-evaluates CanExecute whenever a property on the path changes, e.g. () => A or () => A.B
        /// (both when A is replaced and when the current A's B changes).
        /// </summary>
        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            PropertyObserverNode.Observe(propertyExpression.Body, RaiseCanExecuteChanged);
            return this;
        }
    }

    /// <summary>
    /// Command over an action that takes the command parameter.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        /// <summary>
        /// Never raised: the command can always execute.
        /// </summary>
        public event EventHandler? CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => _executeMethod((T)parameter!);
    }

    /// <summary>
    /// One step of an observed property path; it follows the object that the step before it currently holds.
    /// </summary>
    internal sealed class PropertyObserverNode
    {
        private readonly PropertyInfo _property;
        private readonly PropertyObserverNode? _next;
        private readonly Action _changed;
        private INotifyPropertyChanged? _source;

        private PropertyObserverNode(PropertyInfo property, PropertyObserverNode? next, Action changed)
        {
            _property = property;
            _next = next;
            _changed = changed;
        }

        /// <summary>
        /// Starts observing a path of properties on the instance that the expression starts from.
        /// </summary>
        public static void Observe(Expression body, Action changed)
        {
            var properties = new List<PropertyInfo>();
            var expression = body;
            while (expression is MemberExpression { Member: PropertyInfo property } member)
            {
                properties.Insert(0, property);
                expression = member.Expression;
            }
            if (properties.Count == 0 || expression is not ConstantExpression constant)
            {
                throw new NotSupportedException($"Only a property path such as () => A.B can be observed: {body}");
            }
            PropertyObserverNode? node = null;
            for (int i = properties.Count - 1; i >= 0; i--)
            {
                node = new PropertyObserverNode(properties[i], node, changed);
            }
            node!.SubscribeTo(constant.Value);
        }

        private void SubscribeTo(object? source)
        {
            if (_source != null)
            {
                _source.PropertyChanged -= OnPropertyChanged;
            }
            _source = source as INotifyPropertyChanged;
            if (_source != null)
            {
                _source.PropertyChanged += OnPropertyChanged;
            }
            _next?.SubscribeTo(source == null ? null : _property.GetValue(source));
        }

        private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _property.Name)
            {
                _next?.SubscribeTo(_property.GetValue(sender));
                _changed();
            }
        }
    }
}
