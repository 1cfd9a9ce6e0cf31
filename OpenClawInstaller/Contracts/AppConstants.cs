/*
 * Shared names, paths, the gateway port and the per-provider model list used by the installer,
 * starter and config code. Most members are constants. OpenClawProxyBaseUrl resolves
 * IConfigManager through the Prism container on every read. The static path fields and
 * IsOpenClawInstalled are computed once, when the type is first touched.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using OpenClawInstaller.Pay;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.IO;

namespace OpenClawInstaller.Contracts
{
    /// <summary>
    /// 常用的属性值
    /// </summary>
    internal class AppConstants
    {
        /// <summary>
        /// OpenClaw代理的Url（程序的appsettings.json中的OpenClawProxyBaseUrl）
        /// </summary>
        public static string OpenClawProxyBaseUrl => ContainerLocator.Current.Resolve<IConfigManager>().ReadConfigNode<string>(new[] { "OpenClawProxyBaseUrl" });


        /// <summary>
        /// 弹框窗口名称
        /// </summary>
        public const string DialogWindowName = "DefaultDialogWindow";

        /// <summary>
        /// 主窗口的内容区域名称
        /// </summary>
        public const string MainContentRegion = "MainContentRegion";

        public const string Message="Message";

        /// <summary>
        /// 网关端口
        /// </summary>
        public const int GatewayPort = 51739;


        /// <summary>
        /// 解压目录名
        /// </summary>
        public const string ExtractZipDirName = "openclaw-cn";

        /// <summary>
        /// NodeJS安装目录路径
        /// </summary>
        public static string NodeJsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "NodeJS");

        /// <summary>
        /// Git目录路径
        /// </summary>
        public static string GitDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Git");

        /// <summary>
        /// OpenClaw环境目录
        /// </summary>
        public static string OpenClawEnvDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            );

        /// <summary>
        /// OpenClaw配置文件名
        /// </summary>
        public const string OpenClawConfigFileName = "openclaw.json";

        /// <summary>
        /// Key names for the nodes that are read and written through the config manager.
        /// </summary>
        public static class ConfigNodes
        {
            /// <summary>
            /// 未打扰
            /// </summary>
            public const string NotDisturb = "NotDisturb";
            /// <summary>
            /// 是否有配置
            /// </summary>
            public const string HasConfig = "HasConfig";

            /// <summary>
            /// 工作空间配置节点
            /// </summary>
            public const string WorkSpace = "WorkSpace";

            /// <summary>
            /// 模型提供商配置节点
            /// </summary>
            public const string Provider = "Provider";

            /// <summary>
            /// 模型名称配置节点
            /// </summary>
            public const string ModelName = "ModelName";

            /// <summary>
            /// Key配置节点
            /// </summary>
            public const string ApiKey = "ApiKey";
        }

        /// <summary>
        /// Evaluated once at type initialisation, so an install made later in the same run is not
        /// reflected. All four checks must pass: the openclaw-cn folder under LocalApplicationData,
        /// its nodejs\node.exe, the clawdbot-cn.cmd script, and the nested
        /// node_modules\node_modules\openclaw-cn folder.
        /// </summary>
        public static bool IsOpenClawInstalled = Directory.Exists(Path.Combine(OpenClawEnvDir, "openclaw-cn"))
                 && File.Exists(Path.Combine(OpenClawEnvDir, "openclaw-cn", "nodejs", "node.exe"))
                 && File.Exists(Path.Combine(OpenClawEnvDir, "openclaw-cn","nodejs", "node_modules","clawdbot-cn.cmd"))
                 && Directory.Exists(Path.Combine(OpenClawEnvDir, "openclaw-cn", "nodejs", "node_modules","node_modules", "openclaw-cn"));

        /// <summary>
        /// Places a download in the user's temp folder; for example node-installer.msi becomes
        /// %TEMP%\node-installer.msi.
        /// </summary>
        public static string GetTmpMsi(string fileName) => Path.Combine(Path.GetTempPath(), fileName);

        /// <summary>
        /// The default subDir is empty, which Path.Combine drops, so a call with no argument gives
        /// &lt;user profile&gt;\.openclaw, the folder StartBase writes openclaw.json into.
        /// GetDefaultConfigDir("workspace") gives &lt;user profile&gt;\.openclaw\workspace.
        /// </summary>
        public static string GetDefaultConfigDir(string subDir="") {
            string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return Path.Combine(userProfile, ".openclaw", subDir);
        }

        /// <summary>
        /// Resolves folders beside the executable, Files by default.
        /// </summary>
        public static string GetAppExeDir(string subDir= "Files") => Path.Combine(AppStatics.ExeDirectory, subDir);

        /// <summary>
        /// 模型名称
        /// </summary>
        public static IReadOnlyDictionary<EnumModelProvider, IList<string>> PredefineModels { get; } = new Dictionary<EnumModelProvider, IList<string>>()
        {
            { EnumModelProvider.ZhipuAI, new []{"GLM-4.5-Air", "GLM-5", "GLM-4.7" ,"GLM-4.7-FlashX"} },
            { EnumModelProvider.Qwen, new []{ "qwen-plus", "qwen3-max", "qwen3.5-plus", "qwen3.5-flash", "qwen-turbo" } },
            { EnumModelProvider.DeepSeek, new []{"deepseek-chat", "deepseek-v3.2", "deepseek-r1","DeepSeek-Coder",  } },
            { EnumModelProvider.DouBao, new []{"doubao-seed-1-8-251228", "doubao-seed-2-0-lite-260215", "doubao-seed-2-0-mini-260215", "doubao-seed-2-0-code-preview-260215"} }
        };
    }
}
