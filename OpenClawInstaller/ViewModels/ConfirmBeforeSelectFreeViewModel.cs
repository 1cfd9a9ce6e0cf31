/*
 * Shows a risk notice before a free model is chosen and reports the user's answer through
 * RequestClose. The result is OK when the risk is acknowledged and Cancel when the user goes back
 * to enter an API key. ConfirmBeforeStartViewModel treats OK as consent to switch to the free
 * model.
 */
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using OpenClawInstaller.Contracts;
using OpenClawInstaller.Deploy.Contracts;
using OpenClawInstaller.Deploy.Starters.Frees;
using OpenClawInstaller.Models;
using OpenClawInstaller.Utils;
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.IO;
using System.Windows.Input;

namespace OpenClawInstaller.ViewModels
{
    class ConfirmBeforeSelectFreeViewModel : NotifyBase, IDialogAware
    {
        public ConfirmBeforeSelectFreeViewModel(IDialogService dialogService)
            : base(false)
        {
            GoToConfigApiKeyCommand = new DelegateCommand(() => this.CloseDialog(ButtonResult.Cancel));
            IKnowRiskCommand = new DelegateCommand(() => this.CloseDialog(ButtonResult.OK));
            // Opens a local usage page shipped under the application's Files folder; the notice
            // dialog stays open.
            OpenUrlCommand = new DelegateCommand(() =>
            {
                var fileName = Path.Combine(AppConstants.GetAppExeDir("Files"), "FreeModelTip", "免费大模型使用说明.html");
                MyAppUtils.StartProcess(fileName);
            });
        }

        public ICommand GoToConfigApiKeyCommand { get; private set; }
        public ICommand IKnowRiskCommand { get; private set; }
        public ICommand OpenUrlCommand { get; private set; }

        public string Title => "风险提示";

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

        /// <summary>
        /// Only the three commands are released; the view model holds no other state.
        /// </summary>
        protected override void DisposeCore()
        {
            GoToConfigApiKeyCommand = null;
            IKnowRiskCommand = null;
            OpenUrlCommand = null;
            base.DisposeCore();
        }
    }
}
