// Stand-in for Prism 8's Prism.Services.Dialogs (not served here): IDialogService, IDialogAware and their parameters and results,
// and the RegisterDialog/RegisterDialogWindow registrations of Prism.Ioc.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Prism.Ioc;
using Prism.Services.Dialogs;

namespace Prism.Services.Dialogs
{
    public enum ButtonResult
    {
        None = 0,
        OK = 1,
        Cancel = 2
    }

    /// <summary>
    /// Values handed to a dialog when it opens.
    /// </summary>
    public interface IDialogParameters
    {
    }

    public class DialogParameters : IDialogParameters
    {
    }

    public interface IDialogResult
    {
        ButtonResult Result { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult(ButtonResult result = ButtonResult.None)
        {
            Result = result;
        }

        public ButtonResult Result { get; }
    }

    /// <summary>
    /// View model of a dialog: it asks to be closed through RequestClose.
    /// </summary>
    public interface IDialogAware
    {
        string Title { get; }

        event Action<IDialogResult> RequestClose;

        bool CanCloseDialog();

        void OnDialogClosed();

        void OnDialogOpened(IDialogParameters parameters);
    }

    public interface IDialogService
    {
        /// <summary>
        /// Shows the dialog registered under name, modal, in the window registered under windowName (else a plain window),
        /// and hands its result to callback when it has closed.
        /// </summary>
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback, string? windowName = null);
    }

    /// <summary>
    /// Builds each dialog's view, view model and window from the container.
    /// </summary>
    public class DialogService : IDialogService
    {
        private readonly IContainerExtension _container;

        public DialogService(IContainerExtension container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback, string? windowName = null)
        {
            var view = _container.Resolve<FrameworkElement>(name);
            var viewModel = _container.Resolve<IDialogAware>(name);
            view.DataContext = viewModel;

            Window window;
            if (string.IsNullOrEmpty(windowName))
            {
                window = new Window { SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                window.SetBinding(Window.TitleProperty, new Binding(nameof(IDialogAware.Title)));
            }
            else
            {
                window = _container.Resolve<Window>(windowName);
            }
            window.Owner ??= Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            window.DataContext = viewModel;
            window.Content = view;

            IDialogResult? result = null;
            Action<IDialogResult> requestClose = r =>
            {
                result = r;
                window.Close();
            };
            viewModel.RequestClose += requestClose;
            window.Closing += (s, e) => e.Cancel = !viewModel.CanCloseDialog();
            window.Closed += (s, e) =>
            {
                viewModel.RequestClose -= requestClose;
                viewModel.OnDialogClosed();
                callback?.Invoke(result ?? new DialogResult());
                window.DataContext = null;
                window.Content = null;
            };

            viewModel.OnDialogOpened(parameters);
            window.ShowDialog();
        }
    }
}

namespace Prism.Ioc
{
    /// <summary>
    /// Dialog registrations: each resolve of a name gives a new view, view model and window.
    /// </summary>
    public static class DialogRegistrationExtensions
    {
        /// <summary>
        /// Registers a dialog view and its view model under name (else the view's class name).
        /// </summary>
        public static void RegisterDialog<TView, TViewModel>(this IContainerExtension container, string? name = null)
            where TView : FrameworkElement
            where TViewModel : IDialogAware
        {
            name ??= typeof(TView).Name;
            container.Register<FrameworkElement, TView>(name);
            container.Register<IDialogAware, TViewModel>(name);
        }

        public static void RegisterDialogWindow<TWindow>(this IContainerExtension container, string name)
            where TWindow : Window
            => container.Register<Window, TWindow>(name);
    }
}
