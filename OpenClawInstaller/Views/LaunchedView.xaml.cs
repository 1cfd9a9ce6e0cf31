/*
 * Hosts a WebView2 browser that shows the local gateway's web page inside the installer's main
 * window. The browser starts loading in the background from the constructor. The gateway port and
 * access token come from openclaw.json, or the port falls back to the built-in default. The
 * browser's height follows the main window's height, and a rounded-corner style is added to the
 * page after each navigation.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;
using OpenClawInstaller.Common;
using OpenClawInstaller.Contracts;
using OpenClawInstaller.Events;
using OpenClawInstaller.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;
using IxdaLia.Pure.Extensions;

namespace OpenClawInstaller.Views
{
    /// <summary>
    /// LaunchedView.xaml 的交互逻辑
    /// </summary>
    public partial class LaunchedView : UserControl
    {
        public LaunchedView()
        {
            InitializeComponent();
            // The async void call returns at its first await, so the constructor goes on before
            // the browser is ready; its errors surface only through the catch inside.
            InitializeWebView2Async();

            // 确保窗体的最大高度为系统工作边界区域高度
            Application.Current.MainWindow.MaxHeight = SystemParameters.WorkArea.Height;
            // The handler captures this view and is added each time a LaunchedView is constructed.
            Application.Current.MainWindow.SizeChanged += (s, e) =>
            {
                Window window = Application.Current.MainWindow;
                if (window is not null)
                {
                    // 当窗口大小发生变化时，调整WebView2的高度
                    if (window.WindowState == WindowState.Normal)
                    {
                        // For example, a normal window with ActualHeight 800 gives the browser a
                        // height of 734, while a maximized one of the same height gives 748.
                        this.webView2.Height = Application.Current.MainWindow.ActualHeight - 66; // 减去窗口的边框和其他元素的高度
                    }
                    else
                    {
                        this.webView2.Height = Application.Current.MainWindow.ActualHeight - 52; // 减去窗口的边框和其他元素的高度
                    }
                }
            };
        }


        private async void InitializeWebView2Async()
        {
            try
            {
                // 1. 创建环境（共享实例）
                // 指定自定义用户数据目录
                string localappdata = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // The browser profile lives under LocalApplicationData, in a folder named after
                // the package, then a WebView subfolder.
                string userDataDir = System.IO.Path.Combine(localappdata, AppInformation.Current.PackageName, "WebView");
                // 确保目录存在
                if (!Directory.Exists(userDataDir))
                    Directory.CreateDirectory(userDataDir);

                // Passing null as the browser folder lets WebView2 locate an installed runtime
                // itself.
                var env = await CoreWebView2Environment.CreateAsync(null, userDataDir);

                await this.webView2?.EnsureCoreWebView2Async(env);


                // The default port is kept unless the config has a non-null gateway.port.
                var port = AppConstants.GatewayPort;
                // The gateway's access token is the one its own config holds (gateway.auth.token).
                string token = null;

                string openclawConfigPath = System.IO.Path.Combine(AppConstants.GetDefaultConfigDir(), "openclaw.json");
                // If the file is absent, the token stays null and the URL carries an empty token=
                // value.
                if (openclawConfigPath.IsFileExists())
                {
                    var configContent = File.ReadAllText(openclawConfigPath);
                    var jsonObject = JObject.Parse(configContent);
                    var portValue = jsonObject["gateway"]?["port"];
                    if (portValue != null && portValue.Type != JTokenType.Null)
                        port = portValue.Value<int>();
                    token = jsonObject["gateway"]?["auth"]?["token"]?.ToString();
                }

                // 4. 导航到目标URL
                this.webView2.Source = new Uri($"http://127.0.0.1:{port}?token={Uri.EscapeDataString(token ?? "")}");

                // 5. 设置资源权限（可选）
                this.webView2.CoreWebView2.Settings.IsWebMessageEnabled = true;

                //注入圆角属性
                this.webView2.CoreWebView2.NavigationCompleted += (sender, e) =>
                {
                    // This runs after every completed navigation, so each load appends a new style
                    // element; the script's result is not awaited.
                    this.webView2.CoreWebView2.ExecuteScriptAsync(
                        @"var style = document.createElement('style'); style.textContent = `" + "body {\n                    border-radius: 8px;\n                    overflow: hidden;\n                }" + @"`; document.head.appendChild(style);");
                };
            }
            catch (Exception ex)
            {
                // Failures from creating the environment, reading the file or parsing the JSON all
                // end up here as one message.
                MyAppUtils.ShowMessage($"打开Openclaw页面失败:{ex.Message}");
            }
        }
    }
}
