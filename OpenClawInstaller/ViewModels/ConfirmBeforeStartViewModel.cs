/*
 * Asks, before start, whether to use the free model or to configure a paid one. Choosing the free
 * model opens the risk notice dialog. If the notice is accepted, the free starter is registered as
 * the container's IStart singleton and this dialog closes with OK; otherwise it closes with
 * Cancel. The do-not-disturb choice takes the same path and, on acceptance, hooks a handler that
 * writes a NotDisturb flag when the config manager raises SetConfig.
 */
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using OpenClawInstaller.Contracts;
using OpenClawInstaller.Deploy.Contracts;
using OpenClawInstaller.Deploy.Starters.Frees;
using OpenClawInstaller.Models;
using Prism.Commands;
using Prism.Ioc;
using Prism.Services.Dialogs;
using System;
using System.Windows.Input;

namespace OpenClawInstaller.ViewModels
{
    class ConfirmBeforeStartViewModel : NotifyBase, IDialogAware
    {
        public ConfirmBeforeStartViewModel(IConfigManager configManager)
            : base(false)
        {
            UseFreeModelCommand = new DelegateCommand(() =>
            {
                // The dialog service is resolved from the container when the command runs rather
                // than injected. The notice is shown in the DefaultDialogWindow host, and its
                // result is handled in the callback.
                var dialogService = ContainerLocator.Current.Resolve<IDialogService>();
                dialogService.ShowDialog("ConfirmBeforeSelectFreeView", new DialogParameters(), r =>
                {
                    if (r.Result == ButtonResult.OK)
                    {
                        // Only an accepted notice saves NotDisturb, written when SetConfig is raised;
                        // the handler is hooked once however often the dialog is accepted.
                        if (_notDisturb)
                        {
                            // WriteNotDisturb is static, so every method-group delegate made from
                            // it compares equal, and this removal drops any earlier subscription
                            // before the new one is added.
                            configManager.SetConfig -= WriteNotDisturb;
                            configManager.SetConfig += WriteNotDisturb;
                        }
                        // The free starter is registered before this dialog closes, so it is
                        // already in the container when the caller receives OK.
                        ContainerLocator.Current.RegisterSingleton<IStart, StartQwenFree>();
                        this.CloseDialog(ButtonResult.OK);
                    }
                    else
                    {
                        this.CloseDialog(ButtonResult.Cancel);
                    }
                }, "DefaultDialogWindow");
            });
            GoToConfigFeeModelCommand = new DelegateCommand(() =>
            {
                // Closing with Cancel gives the same result as declining the risk notice, so the
                // caller cannot tell the two apart.
                this.CloseDialog(ButtonResult.Cancel);
            });
            NotDisturbCommand = new DelegateCommand(() =>
            {
                 // NotDisturb is not written here, only marked; declining the notice leaves it unsaved.
                 // The free-model flow then runs as for UseFreeModelCommand.
                 _notDisturb = true;
                UseFreeModelCommand.Execute(null);
            });
        }

        public ICommand UseFreeModelCommand { get; private set; }
        public ICommand GoToConfigFeeModelCommand { get; private set; }

        /// <summary>
        /// Set by NotDisturbCommand; NotDisturb is saved only if the risk notice is then accepted.
        /// </summary>
        private bool _notDisturb;

        public ICommand NotDisturbCommand { get; private set; }

        private static void WriteNotDisturb(IConfigManager configManager) => configManager.WriteConfigNode(true, "NotDisturb");

        public string Title => "标题";

        public event Action<IDialogResult> RequestClose;

        private void CloseDialog(ButtonResult buttonResult)
        {
            RequestClose?.Invoke(new DialogResult(buttonResult));
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {

        }

        public void OnDialogOpened(IDialogParameters parameters)
        {

        }

        protected override void DisposeCore()
        {
            UseFreeModelCommand = null;
            GoToConfigFeeModelCommand = null;
            NotDisturbCommand = null;
            base.DisposeCore();
        }
    }
}
