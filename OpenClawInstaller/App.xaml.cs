/*
 * Builds the whole service graph in the Prism container before any window exists, then resolves
 * the main view model and shows the main window with it as DataContext. The logger is registered
 * first, so the global exception handler, which resolves it only when an exception occurs, can
 * find it. Shutdown runs in the reverse order. The view model is disposed first, then the
 * configuration manager, and the logger last.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Utils.Logs;
using IxdaLia.Wpf.Atom.Utils;
using OpenClawInstaller.Contracts;
using OpenClawInstaller.Deploy.Contracts;
using OpenClawInstaller.Deploy.Installers;
using OpenClawInstaller.Deploy.Starters.Fees.NetPower;
using OpenClawInstaller.Deploy.Starters.Fees.SelfFees;
using OpenClawInstaller.OpenClaws;
using OpenClawInstaller.Pay;
using OpenClawInstaller.Pay.Interfaces;
using OpenClawInstaller.Utils;
using OpenClawInstaller.ViewModels;
using OpenClawInstaller.Views;
using OpenClawInstaller.Views.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Services.Dialogs;
using System;
using System.Windows;

namespace OpenClawInstaller
{
    /// <summary>
    /// 程序入口：注册服务与对话框，显示主窗口；退出时释放启动器、保存配置并写完日志
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Kept so OnExit can dispose the same instance that the window is bound to.
        /// </summary>
        private MainWindowViewModel? _mainViewModel;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var container = ContainerLocator.Current;
            container.RegisterInstance<ILogger>(new FileBufferedLogger("OpenClawInstaller"));
            // 未处理的异常（如无网络时验证ApiKey）写入日志并提示，程序继续运行
            WpfAtomUtils.AddGloablExceptionHandler(ex => container.Resolve<ILogger>().Error(ex, "未处理的异常"));
            // Registered as an instance so OnExit resolves and disposes this very object.
            container.RegisterInstance<IConfigManager>(new AppConfigManager());
            container.RegisterSingleton<IEventAggregator, EventAggregator>();
            container.RegisterSingleton<IDialogService, DialogService>();
            // A single OpenClawGreen singleton serves all three interfaces, so the installer, the
            // starter and IGreen share one object.
            container.RegisterManySingleton<OpenClawGreen>(typeof(IOpenClawInstaller), typeof(IOpenClawStarter), typeof(IGreen));
            container.RegisterSingleton<IInstall, GreenInstaller>();
            // 每个模型提供商一个实例，配置与启动用同一个
            container.RegisterSingleton<ISelfFee, ZhiPuGLMSelfFee>(nameof(EnumModelProvider.ZhipuAI));
            container.RegisterSingleton<ISelfFee, QwenSelfFee>(nameof(EnumModelProvider.Qwen));
            container.RegisterSingleton<ISelfFee, DeepSeekSelfFee>(nameof(EnumModelProvider.DeepSeek));
            container.RegisterSingleton<ISelfFee, DouBaoSelfFee>(nameof(EnumModelProvider.DouBao));
            container.RegisterSingleton<INetPowerFee, NetPowerFee>();
            container.RegisterSingleton<IPayServices, PayServices>();
            // Prism names each dialog after its view type, so the view model opens them with
            // strings such as "ConfigModelView".
            container.RegisterDialog<ConfirmBeforeStartView, ConfirmBeforeStartViewModel>();
            container.RegisterDialog<ConfirmBeforeSelectFreeView, ConfirmBeforeSelectFreeViewModel>();
            container.RegisterDialog<ConfigModelView, ConfigModelViewModel>();
            container.RegisterDialog<HelpCenterView, HelpCenterViewModel>();
            // The named host window that every ShowDialog call selects through
            // AppConstants.DialogWindowName.
            container.RegisterDialogWindow<DefaultDialogWindow>(AppConstants.DialogWindowName);

            // Resolved only after every registration above, since its constructor needs IInstall,
            // IConfigManager, IDialogService and ILogger.
            _mainViewModel = container.Resolve<MainWindowViewModel>();
            MainWindow = new MainWindow { DataContext = _mainViewModel };
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Disposing the view model disposes the current start method and the installer before
            // the configuration is saved.
            _mainViewModel?.Dispose();
            // 配置管理器释放时保存配置，日志记录器释放时写完所有日志
            ContainerLocator.Current.Resolve<IConfigManager>().Dispose();
            (ContainerLocator.Current.Resolve<ILogger>() as IDisposable)?.Dispose();
            base.OnExit(e);
        }
    }
}
