/*
 * Drives the model setup dialog. It lists the selectable model providers and keeps a three-entry
 * step list (workspace, model, validation) whose tips and statuses follow the selected model and
 * workspace. It then saves the user's choice through IConfigManager. On construction it either
 * restores a previously saved provider, model name, key and workspace, or falls back to the first
 * provider entry. The user picks a folder, selects a model, validates its key and accepts the
 * agreement. StartCommand then writes the config nodes and closes the dialog with OK, while
 * Prism's ObservesProperty keeps each command's availability in step with the properties it
 * depends on.
 */
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using OpenClawInstaller.Contracts;
using OpenClawInstaller.Models;
using Prism.Commands;
using Prism.Services.Dialogs;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Windows.Input;
using OpenClawInstaller.Utils;
using Torlavex.Analysis;

namespace OpenClawInstaller.ViewModels
{
    class ConfigModelViewModel : NotifyBase, IDialogAware
    {
        public ConfigModelViewModel(IConfigManager configManager, ILogger logger)
            : base(false)
        {
            // HasConfig is the flag StartCommand writes, so the values read back here are the ones
            // StartCommand saved, and both sides must use the same node names.
            if (configManager.IsTrue("HasConfig"))
            {
                //加载所有配置
                try
                {
                    var info = new AppConfigInfoModel(configManager);
                    WorkspaceDir = info.WorkSpace;
                    // The saved provider must match one of the entries in _models. If none
                    // matches, First throws and the catch below reports the load failure; any
                    // throw before the assignment leaves CurrentModel unset.
                    var savedModel = Models.First(m => m.ModelProvider == info.Provider);
                    savedModel.ModelName = info.ModelName;
                    savedModel.ApiKey = info.ApiKey;
                    // The restored entry is marked valid without calling ValidateApiKeyAsync.
                    // Assigning it to CurrentModel therefore shows the validation step as
                    // finished, and StartCommand can run as soon as the agreement is accepted.
                    savedModel.IsValid = true;
                    CurrentModel = savedModel;

                    UseFee = true;
                }
                catch (Exception ex)
                {
                    MyAppUtils.ShowMessageDialog("加载配置失败!");
                    logger.Error($"加载配置失败!{ex}");
                }
            }
            else
            {
                // With no saved config, the first entry in _models becomes the default selection,
                // and the CurrentModel setter fills the model step tip.
                CurrentModel = Models.First();
            }

            BrowseWorkDirCommand = new DelegateCommand(() =>
            {
                System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();

                // Only an OK result changes WorkspaceDir; cancelling keeps the previous folder,
                // which is initially the default workspace directory.
                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    WorkspaceDir = folderBrowserDialog.SelectedPath;
                }
            });

            ValidateApiCommand = new DelegateCommand(async () =>
            {
                // Validation is attempted only when the selected entry has both a key and a model
                // name. The same test is the command's CanExecute, which is re-checked when
                // CurrentModel or its ModelName or ApiKey raise change notifications.
                if (CurrentModel.IsNotNullAnd(m => !m.ApiKey.IsNullOrBlank() && !m.ModelName.IsNullOrBlank()))
                {
                    // A failed validation changes nothing here, so the validation step keeps its
                    // previous status and tip.
                    if (await CurrentModel.ValidateApiKeyAsync())
                    {
                        this.Steps[2].Status = EnumConfigStepStatus.Finish;
                        this.Steps[2].CollTip = "(已配置并通过验证)";
                    }
                }
            }, () => CurrentModel.IsNotNullAnd(m => !m.ApiKey.IsNullOrBlank() && !m.ModelName.IsNullOrBlank()))
             .ObservesProperty(() => CurrentModel)
             .ObservesProperty(() => CurrentModel.ModelName)
             .ObservesProperty(() => CurrentModel.ApiKey);

            StartCommand = new DelegateCommand(() =>
            {
                // The command is enabled only when the agreement is accepted, the selected entry
                // is valid and a workspace folder is set. All nodes are written before the dialog
                // closes, so they are stored by the time OK is reported.
                MyAppUtils.InitTorlaVexConfig();

                configManager.WriteConfigNode(true, "HasConfig");
                configManager.WriteConfigNode(WorkspaceDir, "WorkSpace");

                // The provider is stored as its enum text. The next time this dialog opens, the
                // constructor finds the entry by comparing this saved provider with each entry's
                // ModelProvider.
                configManager.WriteConfigNode(CurrentModel.ModelProvider.ToString(), "Provider");
                configManager.WriteConfigNode(CurrentModel.ModelName, "ModelName");
                configManager.WriteConfigNode(CurrentModel.ApiKey, "ApiKey");

                this.CloseDialog(ButtonResult.OK);
            }, () => IsAllow && CurrentModel.IsNotNullAnd(c => c.IsValid) && !WorkspaceDir.IsNullOrBlank())
             .ObservesProperty(() => CurrentModel)
             .ObservesProperty(() => CurrentModel.IsValid)
             .ObservesProperty(() => WorkspaceDir)
             .ObservesProperty(() => IsAllow);

            // The address comes from the command parameter, not from CurrentModel; only the
            // tracking text uses the selected provider.
            OpenRegisterAccountUrlCommand = new DelegateCommand<string>((url) =>
            {
                MyAppUtils.StartProcess(url);
                MyAppUtils.TrackConfig($"打开注册{CurrentModel.ModelProvider}大模型账号的网站");
            });
            OpenGetApiKeyCommand = new DelegateCommand<string>((url) =>
            {
                MyAppUtils.StartProcess(url);
                MyAppUtils.TrackConfig($"打开获取{CurrentModel.ModelProvider}大模型API Key的网站");
            });
            OpenDocUrlCommand = new DelegateCommand<string>(
                url =>
                {
                    MyAppUtils.StartProcess(url);
                    MyAppUtils.TrackConfig($"打开大模型推荐网站");
                }
                );
        }

        /// <summary>
        /// Steps is indexed by position: 0 is the workspace step, 1 the model step and 2 the
        /// validation step, and the setters and commands above update those positions directly. The
        /// first two start as finished because a workspace and a model are preset, while validation
        /// starts in progress.
        /// </summary>
        private IList<ConfigStepModel> _steps = new List<ConfigStepModel>()
        {
            new ConfigStepModel("配置目录","配置工作目录"){ Status=EnumConfigStepStatus.Finish, Description="指定AI的工作区域，执行日志等信息将存放在这里", CollTip=$"(已指定：{AppConstants.GetDefaultConfigDir("workspace")})"},
            new ConfigStepModel("选择模型","选择AI服务"){ Description="选择使用AI的平台，或注册一个新账号", Status=EnumConfigStepStatus.Finish, LinkTitle="如何选择适合自己的大模型平台？点此查看>>", LinkUrl= Path.Combine(AppConstants.GetAppExeDir("Files"), "如何选择大模型.html") },
            new ConfigStepModel("验证权限","验证模型权限"){ Status=EnumConfigStepStatus.During,CollTip="未完成"}
        };
        public IList<ConfigStepModel> Steps
        {
            get => _steps;
        }

        /// <summary>
        /// Each entry pairs a provider with an address, an icon path, a description text and two
        /// web pages. The first entry is the default selection when no config is saved.
        /// </summary>
        private IList<ModelInfoModel> _models = new List<ModelInfoModel>()
        {
            new ModelInfoModel(EnumModelProvider.ZhipuAI,
                 "https://open.bigmodel.cn/api/paas/v4",
                "/Images/ConfigModel/glm.png",
                "智谱 AI：提供多款大模型个人免费试用服务，在有效降低使用成本的同时，保障稳定流畅的使用体验。",
                "https://bigmodel.cn/special_area",
                 "https://open.bigmodel.cn/login?redirect=/usercenter/proj-mgmt/apikeys"),
            new ModelInfoModel(EnumModelProvider.Qwen,
                "https://dashscope.aliyuncs.com/compatible-mode/v1",
                "/Images/ConfigModel/qwen.png",
                "通义千问：阿里旗下官方大模型，综合性价比突出，推荐选用 Qwen‑Plus 版本。",
                "https://www.aliyun.com/daily-act/ecs/activity_selection?source=5176.29345612&userCode=xsngby7y",
                "https://bailian.console.aliyun.com/cn-beijing/#/home"),
            new ModelInfoModel(EnumModelProvider.DeepSeek,
                "https://api.deepseek.com",
                "/Images/ConfigModel/deepseek.png",
                "Deepseek：通用对话模型，API价格极低，新用户注册赠送调用额度",
                "https://platform.deepseek.com/sign_in",
                "https://platform.deepseek.com/sign_in"),
            new ModelInfoModel(EnumModelProvider.DouBao,
                "https://ark.cn-beijing.volces.com/api/v3",
                "/Images/ConfigModel/doubao.png",
                "豆包（Doubao）：字节跳动自研大模型，对中文语境理解精准自然，推荐使用 Doubao Seed 1.8。",
                "https://console.volcengine.com/auth/login?redirectURI=https://www.volcengine.com/experience/ark?mode=chat&modelId=doubao-seed-1-8-251228",
                "https://console.volcengine.com/auth/login?redirectURI=https://www.volcengine.com/experience/ark?csid=excs-202602032030-%5BWxt-62RTvhcEnY19rzJHk%5D&mode=chat&modelId=doubao-seed-1-8-251228"),
        };

        public IEnumerable<ModelInfoModel> Models
        {
            get => _models;
        }

        private ModelInfoModel _currentModel;
        public ModelInfoModel CurrentModel
        {
            get => _currentModel;
            set
            {
                // SetProperty returns false when the same entry is reassigned, so the step tips
                // and the tracking call run only on a real change.
                if (SetProperty(ref _currentModel, value))
                {
                    Steps[1].CollTip = "(已选择：" + _currentModel.ModelProvider.GetEnumDescription() + ")";

                    // The validation step mirrors the new entry's IsValid, so switching to an
                    // entry whose IsValid is already true shows the step as finished without
                    // validating again.
                    if (_currentModel.IsValid)
                    {
                        this.Steps[2].CollTip = "(已配置并通过验证)";
                        this.Steps[2].Status = EnumConfigStepStatus.Finish;
                    }
                    else
                    {
                        this.Steps[2].CollTip = "(未完成)";
                        this.Steps[2].Status = EnumConfigStepStatus.During;
                    }

                    MyAppUtils.TrackConfig($"选中模型{_currentModel.ModelProvider}");

                }
            }
        }

        /// <summary>
        /// Starts at the same default directory that the workspace step's initial tip shows, so the
        /// tip and the value agree before any folder is chosen.
        /// </summary>
        private string _workspaceDir = AppConstants.GetDefaultConfigDir("workspace");
        public string WorkspaceDir
        {
            get => _workspaceDir;
            set
            {
                if (SetProperty(ref _workspaceDir, value))
                {
                    Steps[0].CollTip = "(已指定：" + _workspaceDir + ")";
                    MyAppUtils.TrackConfig($"选中工作目录" + _workspaceDir);

                }
            }
        }

        private bool _isAllow;
        public bool IsAllow
        {
            get => _isAllow;
            set
            {
                if (SetProperty(ref _isAllow, value))
                {
                    MyAppUtils.TrackConfig($"{(_isAllow ? "同意" : "取消同意")}用户协议");
                }
            }
        }

        /// <summary>
        /// True only after a saved configuration loaded without error; it is set once in the
        /// constructor and raises no change notification.
        /// </summary>
        public bool UseFee { get; private set; }

        public ICommand ValidateApiCommand { get; private set; }

        public ICommand BrowseWorkDirCommand { get; private set; }

        public ICommand StartCommand { get; private set; }

        public ICommand OpenRegisterAccountUrlCommand { get; private set; }

        public ICommand OpenGetApiKeyCommand { get; private set; }
        public ICommand OpenDocUrlCommand { get; private set; }

        public event Action<IDialogResult> RequestClose;

        private void CloseDialog(ButtonResult buttonResult)
        {
            RequestClose?.Invoke(new DialogResult(buttonResult));
        }

        public string Title => "大模型设置中心";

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
        /// After disposal, Steps and Models return null and the commands are gone, so bindings must
        /// not use this instance again.
        /// </summary>
        protected override void DisposeCore()
        {
            BrowseWorkDirCommand = null;
            ValidateApiCommand = null;
            StartCommand = null;
            OpenRegisterAccountUrlCommand = null;
            OpenGetApiKeyCommand = null;
            OpenDocUrlCommand = null;
            _steps.Clear();
            _steps = null;
            _models.Clear();
            _models = null;
            base.DisposeCore();
        }
    }
}
