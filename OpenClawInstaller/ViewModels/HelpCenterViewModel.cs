/*
 * Backs the help dialog: it lists local help pages, opens a chosen page or the contact window, and
 * sends user feedback as a tracking event. Opening a page also records which document was opened,
 * chosen by the ending of its file name.
 */
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Extensions;
using Torlavex.Analysis.Models;
using OpenClawInstaller.Contracts;
using OpenClawInstaller.Models;
using OpenClawInstaller.Pay.Interfaces;
using OpenClawInstaller.Utils;
using Prism.Commands;
using Prism.Services.Dialogs;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;

namespace OpenClawInstaller.ViewModels
{
    class HelpCenterViewModel : NotifyBase, IDialogAware
    {
        /// <summary>
        /// Each item pairs a question with a local HTML file under the application's Files folder.
        /// These file names must keep the endings that OpenUrlCommand checks for tracking.
        /// </summary>
        public IEnumerable<ConfigDocUrlItemModel> Items { get; } = new List<ConfigDocUrlItemModel>()
        {
             new ConfigDocUrlItemModel("产品如何使用？怎么一键部署龙虾Claw？", Path.Combine(AppConstants.GetAppExeDir("Files"), "Instructions", "使用说明.html")),
            new ConfigDocUrlItemModel("如何挑选适合自己的大模型？", Path.Combine(AppConstants.GetAppExeDir("Files"),"如何选择大模型.html")),
            new ConfigDocUrlItemModel("如何获取免费大模型Token？", Path.Combine(AppConstants.GetAppExeDir("Files"),"FreeModelTip", "免费大模型使用说明.html")),
        };

        public HelpCenterViewModel(IPayServices payServices)
            : base(false)
        {
            OpenUrlCommand = new DelegateCommand<string>(urlOrFile =>
            {
                MyAppUtils.StartProcess(urlOrFile);
                // Order matters: the free-model page's name also ends with the general
                // instructions page's name, so it is tested first. Tested later, it would be
                // tracked as the general instructions. Paths that match none of the three endings
                // are opened but not tracked.
                if (urlOrFile.EndsWith("免费大模型使用说明.html"))
                {
                    MyAppUtils.TrackDoc("打开免费大模型使用说明");
                }
                else if (urlOrFile.EndsWith("如何选择大模型.html"))
                {
                    // Sends the same config event text as the model recommendation link in
                    // ConfigModelViewModel, so both are recorded as the same action.
                    MyAppUtils.TrackConfig("打开大模型推荐网站");
                }
                else if (urlOrFile.EndsWith("使用说明.html"))
                {
                    MyAppUtils.TrackDoc("打开使用说明");
                }
            }
            );

            OpenContactUsCommand = new DelegateCommand(() =>
            {
                payServices.OpenContactUsWindow();
            });

            SubmitMsgCommand = new DelegateCommand(() =>
            {
                // The feedback text goes out as the Data value of a User_Comment event. The
                // message is not cleared afterwards, so the command stays enabled and the same
                // text can be sent again.
                CustomEventParams actionParms = new CustomEventParams();
                actionParms.Add("Action", "用户反馈");
                actionParms.Add("Data", UserMessage);
                MyAppUtils.Track("User_Comment", actionParms);
            }, () => !UserMessage.IsNullOrBlank())
            .ObservesProperty(() => UserMessage);
        }

        public ICommand OpenUrlCommand { get; private set; }
        public ICommand OpenContactUsCommand { get; private set; }
        public ICommand SubmitMsgCommand { get; private set; }

        private string _userMessage;
        public string UserMessage
        {
            get => _userMessage;
            set => SetProperty(ref _userMessage, value);
        }

        public string Title => "帮助与支持";

        public event System.Action<IDialogResult> RequestClose;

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
            OpenUrlCommand = null;
            OpenContactUsCommand = null;
            SubmitMsgCommand = null;
            base.DisposeCore();
        }
    }
}
