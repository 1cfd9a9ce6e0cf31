/*
 * Drives the main window through the install-and-launch flow and exposes its state to bindings.
 * Status decides which commands are enabled, while Progress, Message and MainContent show what is
 * happening. InstallCommand installs, picks a start method from saved configuration or from
 * dialogs, and then starts the gateway. ConfigModelCommand reopens model configuration and
 * restarts with the saved provider. Install progress and action texts arrive on other threads and
 * are handed to the dispatcher. The start method last used is kept so that disposal can stop the
 * running gateway.
 */
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using OpenClawInstaller.Contracts;
using OpenClawInstaller.Contracts.New;
using OpenClawInstaller.Deploy.Contracts;
using OpenClawInstaller.Deploy.Starters.Frees;
using OpenClawInstaller.Events;
using OpenClawInstaller.Models;
using OpenClawInstaller.Utils;
using OpenClawInstaller.Views;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Services.Dialogs;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace OpenClawInstaller.ViewModels
{
    /// <summary>
    /// 主窗口：按EnumNewStatus的流程部署、选择模型并启动OpenClaw，启动成功后在主内容区显示网关页面
    /// </summary>
    class MainWindowViewModel : NotifyBase
    {
        /// <summary>
        /// Used at run time to resolve start methods by concrete type, by IStart, or by provider
        /// name.
        /// </summary>
        private readonly IContainerExtension _container;
        private readonly IInstall _install;
        private readonly IConfigManager _configManager;
        private readonly IDialogService _dialogService;
        private readonly ILogger _logger;

        /// <summary>
        /// 最近一次使用的启动方式，退出时释放（停止网关）
        /// </summary>
        private IStart? _start;

        public MainWindowViewModel(IContainerExtension container, IInstall install, IConfigManager configManager, IDialogService dialogService, IEventAggregator eventAggregator, ILogger logger)
            : base(false)
        {
            _container = container;
            _install = install;
            _configManager = configManager;
            _dialogService = dialogService;
            _logger = logger;

            // 进度与安装动作在安装任务的线程上发出，这里转到界面线程
            _install.ProgressChanged += p => Application.Current.Dispatcher.InvokeAsync(() => Progress = p);
            // Action texts from the installer become Message on the UI thread, just as progress
            // does.
            eventAggregator.GetEvent<InstallActionChangedEvent>().Subscribe(text => Application.Current.Dispatcher.InvokeAsync(() => Message = text));

            // Exceptions are caught inside InstallAndStartAsync, so none escape the
            // fire-and-forget command. It is enabled when ready, after a failed install or after a
            // failed launch, and ObservesProperty re-queries it whenever Status changes.
            InstallCommand = new DelegateCommand(async () => await InstallAndStartAsync(),
                () => Status is EnumNewStatus.ReadyToInstall or EnumNewStatus.InstallFailed or EnumNewStatus.LunchFailed)
                .ObservesProperty(() => Status);
            HelpCommand = new DelegateCommand(() => ShowDialog("HelpCenterView"));
            // Only available once a start has been tried, that is after a successful start or a
            // failed launch.
            ConfigModelCommand = new DelegateCommand(async () => await ConfigModelAndStartAsync(),
                () => Status is EnumNewStatus.Started or EnumNewStatus.LunchFailed)
                .ObservesProperty(() => Status);
        }

        public ICommand InstallCommand { get; }

        public ICommand ConfigModelCommand { get; }

        public ICommand HelpCommand { get; }

        private EnumNewStatus _status = EnumNewStatus.ReadyToInstall;
        public EnumNewStatus Status
        {
            get => _status;
            private set
            {
                // StatusText derives from Status, so it is raised only when Status really changes.
                if (SetProperty(ref _status, value))
                {
                    RaisePropertyChanged(nameof(StatusText));
                }
            }
        }

        /// <summary>
        /// Shows the description attached to the enum member rather than its name.
        /// </summary>
        public string StatusText => Status.GetEnumDescription();

        private double _progress;
        public double Progress
        {
            get => _progress;
            private set => SetProperty(ref _progress, value);
        }

        private string? _message;
        public string? Message
        {
            get => _message;
            private set => SetProperty(ref _message, value);
        }

        private object? _mainContent;
        /// <summary>
        /// 主内容区（AppConstants.MainContentRegion）显示的视图
        /// </summary>
        public object? MainContent
        {
            get => _mainContent;
            private set => SetProperty(ref _mainContent, value);
        }

        /// <summary>
        /// 部署，选择启动方式，启动OpenClaw
        /// </summary>
        private async Task InstallAndStartAsync()
        {
            try
            {
                // Clears any error left by an earlier attempt before the new run.
                Message = null;
                Status = EnumNewStatus.Installing;
                var installResult = await _install.InstallAsync();
                if (!installResult.Success)
                {
                    Message = installResult.Error;
                    Status = EnumNewStatus.InstallFailed;
                    return;
                }
                // Forced to 100 after a successful install, whatever the last progress report was.
                Progress = 100;
                Status = EnumNewStatus.Installed;

                // May show modal dialogs, and sets Status and overwriteConfig according to the
                // path it takes.
                var start = ChooseStart(out bool overwriteConfig);
                if (start == null)
                {
                    // 对话框被关闭，没有选择启动方式
                    Status = EnumNewStatus.ReadyToInstall;
                    return;
                }
                await StartAsync(start, overwriteConfig);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "部署或启动失败");
                Message = ex.Message;
                // Status shows which phase threw: still Installing means the install threw, and
                // any later status counts as a launch failure.
                Status = Status == EnumNewStatus.Installing ? EnumNewStatus.InstallFailed : EnumNewStatus.LunchFailed;
            }
        }

        /// <summary>
        /// 重新设置大模型：确定后停止正在运行的网关，按首次配置的方式用保存的模型启动；取消时不做任何改变
        /// </summary>
        private async Task ConfigModelAndStartAsync()
        {
            // Anything but OK leaves the gateway, the page and Status untouched.
            if (ShowDialog("ConfigModelView") != ButtonResult.OK)
            {
                return;
            }
            try
            {
                // 不释放_start：它会一并释放共用的网关启动器与日志记录器，之后无法再启动；这里只停止网关
                MyAppUtils.TryKillBackProcess(_logger);
                // The gateway page is removed while the new model is being started.
                MainContent = null;
                Status = EnumNewStatus.WaitToUse;
                // overwriteConfig is true so that the newly saved model replaces the existing
                // OpenClaw configuration.
                await StartAsync(ConfigSavedSelfFee(), true);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "启动失败");
                Message = ex.Message;
                Status = EnumNewStatus.LunchFailed;
            }
        }

        /// <summary>
        /// 用选定的启动方式启动OpenClaw，成功后在主内容区显示网关页面，失败时显示错误
        /// </summary>
        private async Task StartAsync(IStart start, bool overwriteConfig)
        {
            // Stored before starting, so DisposeCore also disposes a start method whose start
            // failed.
            _start = start;
            Message = "正在启动OpenClaw...";
            var startResult = await start.StartOpenClawAsync(overwriteConfig);
            if (!startResult.Success)
            {
                Message = startResult.Error;
                Status = EnumNewStatus.LunchFailed;
                return;
            }
            // Success clears the progress text and shows a new LaunchedView each time.
            Message = null;
            Status = EnumNewStatus.Started;
            MainContent = new LaunchedView();
        }

        /// <summary>
        /// 选择启动方式：有保存的配置时用保存的模型；不再提示时用免费模型；否则询问用户
        /// </summary>
        /// <param name="overwriteConfig">是否覆盖已有的OpenClaw配置文件</param>
        /// <returns>对话框被关闭时为null</returns>
        private IStart? ChooseStart(out bool overwriteConfig)
        {
            // Only the dialog path further down sets this to true; saved configuration and the
            // no-prompt free model keep the existing configuration file.
            overwriteConfig = false;
            // Saved configuration takes priority over the no-prompt flag.
            if (_configManager.IsTrue(AppConstants.ConfigNodes.HasConfig))
            {
                Status = EnumNewStatus.WaittingStart;
                return ConfigSavedSelfFee();
            }
            if (_configManager.IsTrue(AppConstants.ConfigNodes.NotDisturb))
            {
                Status = EnumNewStatus.WaittingStart;
                // Resolved by concrete type, not through the IStart registration.
                return _container.Resolve<StartQwenFree>();
            }

            overwriteConfig = true;
            Status = EnumNewStatus.Introduce;
            // OK picks the free model and Cancel opens model configuration; any other result, such
            // as None when the window is simply closed, gives null.
            var result = ShowDialog("ConfirmBeforeStartView");
            if (result == ButtonResult.OK)
            {
                // 确认使用免费模型时，对话框已把StartQwenFree注册为IStart
                Status = EnumNewStatus.WaitToUse;
                return _container.Resolve<IStart>();
            }
            if (result == ButtonResult.Cancel)
            {
                Status = EnumNewStatus.ConfigAIModel;
                // If model configuration is not confirmed with OK, control falls through to the
                // null return.
                if (ShowDialog("ConfigModelView") == ButtonResult.OK)
                {
                    Status = EnumNewStatus.WaitToUse;
                    return ConfigSavedSelfFee();
                }
            }
            return null;
        }

        /// <summary>
        /// 用保存的模型提供商、模型名称、ApiKey和工作目录配置该提供商的启动方式
        /// </summary>
        private IStart ConfigSavedSelfFee()
        {
            var info = new AppConfigInfoModel(_configManager);
            // The key is the enum member name, which matches the names used for the ISelfFee
            // registrations in App.
            var selfFee = _container.Resolve<ISelfFee>(info.Provider.ToString());
            selfFee.Config(info.WorkSpace, info.ModelName, info.ApiKey);
            // The cast requires the resolved ISelfFee to also implement IStart, otherwise it
            // throws InvalidCastException.
            return (IStart)selfFee;
        }

        /// <summary>
        /// 在默认弹框窗口中显示对话框，关闭后返回其结果
        /// </summary>
        private ButtonResult ShowDialog(string name)
        {
            // Stays None if the callback never sets a result.
            var result = ButtonResult.None;
            // Prism's ShowDialog is modal, so the callback has already stored the result when this
            // call returns.
            _dialogService.ShowDialog(name, new DialogParameters(), r => result = r.Result, AppConstants.DialogWindowName);
            return result;
        }

        /// <summary>
        /// 释放启动方式（停止网关）与OpenClaw
        /// </summary>
        protected override void DisposeCore()
        {
            // _start is null when no start has been attempted; the installer is disposed in every
            // case.
            _start?.Dispose();
            _install.Dispose();
            base.DisposeCore();
        }
    }
}
