/*
 * Static helpers for a WPF desktop app on Windows. They cover a folder picker on the shell's
 * SHBrowseForFolder, a multi-select file dialog, and running actions on the application dispatcher
 * or a synchronization context. They also read and flip the user's light/dark registry setting,
 * swap the app's merged light and dark theme dictionaries, restart the process, and show unhandled
 * exceptions in message boxes. The theme methods share ResourceEquals to find the current theme
 * dictionary. The exception handlers share BuildMessages to flatten an exception chain into lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;
using IxdaLia.Wpf.Atom.Contracts.FileFilters;
using Microsoft.Win32;

namespace IxdaLia.Wpf.Atom.Utils
{
    public static class WpfAtomUtils
    {

        #region Native APIs

        private const uint BIF_RETURNONLYFSDIRS = 0x00000001;
        private const uint BIF_NEWDIALOGSTYLE = 0x00000040;
        private const uint BIF_EDITBOX = 0x00000010;
        /// <summary>
        /// The combined value is 0x50, the new-style dialog flag plus the edit-box flag.
        /// </summary>
        private const uint BIF_USENEWUI = BIF_NEWDIALOGSTYLE | BIF_EDITBOX;
        /// <summary>
        /// 用来查找目录
        /// </summary>
        /// <param name="lpbi"></param>
        /// <returns></returns>
        [DllImport("shell32.dll")]
        private static extern IntPtr SHBrowseForFolder(ref BROWSEINFO lpbi);

        /// <summary>
        /// Writes the file system path of the item id list into the buffer and returns false when
        /// the item has no such path.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern bool SHGetPathFromIDList(
            IntPtr pidl, StringBuilder pszPath);

        /// <summary>
        /// Frees the item id list that SHBrowseForFolder allocates and hands to the caller.
        /// </summary>
        [DllImport("ole32.dll")]
        private static extern void CoTaskMemFree(IntPtr pv);

        /// <summary>
        /// Field order and types follow the native BROWSEINFO layout, because the struct is passed
        /// by reference to SHBrowseForFolder.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct BROWSEINFO
        {
            public IntPtr hwndOwner;
            public IntPtr pidlRoot;
            public String pszDisplayName;
            public String lpszTitle;

            public UInt32 ulFlags;

            // ReSharper disable once NotAccessedField.Local
            public IntPtr lpfn;
            public IntPtr lParam;
            public int iImage;
        }

        #endregion

        /// <summary>
        /// 打开文件目录
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        public static string OpenFolderDialog(Window owner)
        {
            // Declared before the try so the finally block can free whatever the dialog returned,
            // whether the method returns a path, falls through or catches an exception.
            var pidl = IntPtr.Zero;

            try
            {
                var bi = new BROWSEINFO();

                // This check sits inside the try, so an exception from it ends in the error
                // message box instead of reaching the caller.
                AppUtils.AssertNotNull(owner, nameof(Window));

                bi.hwndOwner = new WindowInteropHelper(owner).Handle;
                bi.ulFlags = BIF_RETURNONLYFSDIRS | BIF_USENEWUI;

                // A cancelled dialog returns zero and the method falls through to string.Empty.
                pidl = SHBrowseForFolder(ref bi);
                if (pidl != IntPtr.Zero)
                {
                    // 260 is MAX_PATH, the buffer length SHGetPathFromIDList writes into.
                    var buffer = new StringBuilder(260);
                    if (SHGetPathFromIDList(pidl, buffer))
                    {
                        return buffer.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"无法打开文件夹浏览器: {ex.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                if (pidl != IntPtr.Zero)
                    CoTaskMemFree(pidl);
            }

            // Cancelling, choosing an item without a file system path, and an exception all return
            // an empty string.
            return string.Empty;
        }

        /// <summary>
        /// 立刻通过UI线程调用操作(阻塞调用)
        /// </summary>
        /// <param name="action"></param>
        public static void InvokeAtOnce(Action action)
        {
            // Without an Application the comparison is also not true, and the null-conditional
            // Invoke then does nothing, so the action is skipped.
            if (Application.Current?.Dispatcher?.CheckAccess() != true)
            {
                Application.Current?.Dispatcher?.Invoke(action);
            }
            else action?.Invoke();
        }

        /// <summary>
        /// 通过UI线程调用操作(阻塞调用)
        /// </summary>
        /// <param name="action"></param>
        public static void Invoke(Action action, DispatcherPriority dispatcherPriority = DispatcherPriority.Background)
        {
            // Off the UI thread the caller blocks until the action has run at the given priority,
            // Background by default, so it waits behind higher-priority queued work; on the UI
            // thread it runs at once and the priority is ignored.
            if (Application.Current?.Dispatcher?.CheckAccess() != true)
            {
                Application.Current?.Dispatcher?.Invoke(dispatcherPriority, action);
            }
            else action?.Invoke();
        }
        /// <summary>
        /// 立刻通过UI线程调用操作(非阻塞调用)
        /// </summary>
        /// <param name="action"></param>
        public static void BeginInvokeAtOnce(Action action)
        {
            // Queues the action at the dispatcher's default Normal priority and returns at once;
            // without an Application nothing is queued.
            Application.Current?.Dispatcher?.BeginInvoke(action);
        }
        /// <summary>
        /// 通过UI线程调用操作(非阻塞调用)
        /// </summary>
        /// <param name="action"></param>
        public static void BeginInvoke(Action action, DispatcherPriority dispatcherPriority = DispatcherPriority.Background)
        {
            // Queued at the given priority, Background by default, so it runs after
            // higher-priority dispatcher work.
            Application.Current?.Dispatcher?.BeginInvoke(dispatcherPriority, action);
        }
        /// <summary>
        /// 提交操作到SyncCtx
        /// </summary>
        /// <param name="action"></param>
        public static void SyncCtxPost(SendOrPostCallback action, object? state) => SyncCtx.Post(action, state);
        /// <summary>
        /// 提交操作到SyncCtx
        /// </summary>
        /// <param name="action"></param>
        public static void SyncCtxSend(SendOrPostCallback action, object? state)
        {
            // Send goes to the calling thread's current SynchronizationContext, or to the
            // dispatcher's when that thread has none (a worker thread).
            if (Application.Current?.Dispatcher?.CheckAccess() != true)
            {
                // Send returns only after the callback has run.
                SyncCtx.Send(action, state);
            }
            else action?.Invoke(state);
        }

        /// <summary>
        /// The calling thread's SynchronizationContext, else the UI dispatcher's.
        /// </summary>
        private static SynchronizationContext SyncCtx => SynchronizationContext.Current ?? new DispatcherSynchronizationContext(Application.Current.Dispatcher);

        /// <summary>
        /// Handler for command CanExecute that always enables the command and marks the event
        /// handled so it routes no further.
        /// </summary>
        public static void AlwaysCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = true;
        }
        /// <summary>
        /// 重启程序
        /// </summary>
        public static void Restart()
        {
            // The main window closes first, and the app shuts down according to its shutdown mode;
            // the new instance starts from this process's executable path.
            SystemCommands.CloseWindow(Application.Current.MainWindow);
            Process.Start(Process.GetCurrentProcess().MainModule.FileName);
        }


        /// <summary>
        /// 打开文件对话框
        /// </summary>
        /// <param name="originPath"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static OpenFileDialog OpenFileDialog(string originPath, IFileFilter filter)
        {
            AppUtils.AssertNotNull(filter, nameof(filter));

            var d = new OpenFileDialog();
            d.Filter = filter.Filter;

            // The initial directory is set only for an existing directory; otherwise the dialog
            // picks its own start folder.
            if (FileExtensions.IsDirectoryExists(originPath))
            {
                d.InitialDirectory = originPath;
            }

            d.CheckFileExists = true;
            d.CheckPathExists = true;
            d.Title = "选择文件";
            // With several files allowed, callers read FileNames on the returned dialog.
            d.Multiselect = true;

            // ShowDialog returns a nullable bool; cancel or close gives false, and the method
            // returns null.
            if (d.ShowDialog() == true)
            {
                return d;
            }

            return null;
        }

        /// <summary>
        /// 强制切换Windows系统亮暗主题
        /// </summary>
        /// <param name="toLight"></param>
        public static bool SwitchSysTheme(bool? toLight = default)
        {
            try
            {
                // Opened writable; when the key is missing, reg is null, the null-conditional
                // calls skip everything and the method still returns true.
                using (var reg = Registry.CurrentUser.OpenSubKey(
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Themes\Personalize", true))
                {
                    // The DWORD to write: 1 for light, 0 for dark.
                    int val = 0;
                    if (toLight != null)
                    {
                        val = toLight == true ? 1 : 0;
                    }

                    // ReSharper disable once UseNullPropagationWhenPossible
                    var app = reg?.GetValue("AppsUseLightTheme") as int?;
                    // ReSharper disable once UseNullPropagationWhenPossible
                    var sys = reg?.GetValue("SystemUsesLightTheme") as int?;
                    if (app != null || sys != null)
                    {
                        if (toLight == null)
                        {
                            // With no target the current state is flipped, reading
                            // AppsUseLightTheme first and SystemUsesLightTheme as fallback, so
                            // app=1 writes 0 (dark) and app=0 writes 1.
                            val = (app ?? sys ?? 0) > 0 ? 0 : 1;
                        }

                        // Only values that already exist are written; a missing value is not
                        // created.
                        if (app != null)
                        {
                            reg?.SetValue("AppsUseLightTheme", val, RegistryValueKind.DWord);
                        }

                        if (sys != null)
                        {
                            reg?.SetValue("SystemUsesLightTheme", val, RegistryValueKind.DWord);
                        }
                    }
                }
                return true;
            }
            catch
            {
                // Any exception while opening or writing the key is reported only as false.
                return false;
            }
        }

        /// <summary>
        /// Windows系统是否为亮模式
        /// </summary>
        /// <returns></returns>
        public static bool? IsLightSysTheme()
        {
            try
            {
                using (var reg = Registry.CurrentUser.OpenSubKey(
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Themes\Personalize"))
                {

                    var app = reg?.GetValue("AppsUseLightTheme") as int?;
                    var sys = reg?.GetValue("SystemUsesLightTheme") as int?;

                    if (app != null || sys != null)
                    {
                        // AppsUseLightTheme takes precedence when both exist, and any positive
                        // value counts as light.
                        return (app ?? sys ?? 0) > 0;
                    }

                }
            }
            catch
            {
            }
            // Null means unknown: the key or both values are missing, or reading threw.
            return null;
        }

        /// <summary>
        /// 刷新主题（当前主题会status取反）
        /// </summary>
        /// <param name="toLightThem"></param>
        /// <returns></returns>
        public static ResourceDictionary? RefreshTheme(bool? toLightThem = default)
        {
            string lightThemeUri = "pack://application:,,,/IxdaLia.Wpf.Core;component/Resources/LightTheme.xaml";
            string darkThemeUri = "pack://application:,,,/IxdaLia.Wpf.Core;component/Resources/DarkTheme.xaml";

            // With no target the merged theme is detected and flipped: light found switches to
            // dark, else dark found switches to light, else null is returned and nothing changes.
            if (toLightThem is null)
            {
                var source = Application.Current.Resources.MergedDictionaries;

                var lightRes = (from a in source
                                where ResourceEquals(a, lightThemeUri)
                                select a).FirstOrDefault();

                if (lightRes is not null)
                {
                    return SwitchTheme(lightThemeUri, darkThemeUri);
                }

                var darkRes = (from a in source
                               where ResourceEquals(a, darkThemeUri)
                               select a).FirstOrDefault();

                if (darkRes is not null)
                {
                    return SwitchTheme(darkThemeUri, lightThemeUri);
                }
            }
            else
            {
                // True removes the dark dictionary and adds light; false does the reverse.
                if (toLightThem == true)
                {
                    return SwitchTheme(darkThemeUri, lightThemeUri);
                }
                else
                {
                    return SwitchTheme(lightThemeUri, darkThemeUri);
                }
            }
            return null;
        }

        public static ResourceDictionary SwitchTheme(string fromThemeUri, string toThemeUri)
        {
            AppUtils.AssertNotNull(fromThemeUri, nameof(fromThemeUri));
            AppUtils.AssertNotNull(toThemeUri, nameof(toThemeUri));

            var source = Application.Current.Resources.MergedDictionaries;

            // Matching goes through ResourceEquals, so a relative Source inside the URI counts as
            // the source theme.
            source.RemoveAll((a) => ResourceEquals(a, fromThemeUri));

            ResourceDictionary target = new ResourceDictionary
            {
                Source = new Uri(toThemeUri, UriKind.RelativeOrAbsolute)
            };

            // Added last, so its keys take precedence over earlier merged dictionaries that define
            // the same keys.
            source.Add(target);

            return target;
        }

        /// <summary>
        /// An absolute Source must equal the URI. A relative Source only needs to occur inside it,
        /// so "/IxdaLia.Wpf.Core;component/Resources/DarkTheme.xaml" matches the dark pack URI.
        /// A dictionary without a Source never matches.
        /// </summary>
        internal static bool ResourceEquals(ResourceDictionary resource, string uri)
            => resource.Source != null && (resource.Source.IsAbsoluteUri ?
             uri.EqualsIgnoreCase(resource.Source.OriginalString, StringComparison.CurrentCultureIgnoreCase) :
             uri.ContainsIgnoreCase(resource.Source.OriginalString, StringComparison.CurrentCultureIgnoreCase));

        /// <summary>
        /// 添加全局异常处理
        /// </summary>
        /// <param name="action"></param>
        public static void AddGloablExceptionHandler(Action<Exception>? action = null)
        {
            // Handled is set after the message, so WPF keeps running after dispatcher exceptions.
            // Each call adds another set of handlers.
            Application.Current.DispatcherUnhandledException += HandleApp;
            // This event cannot mark the exception handled, so its handler only reports before the
            // runtime ends the process.
            AppDomain.CurrentDomain.UnhandledException += HandleCurrentDomain;
            // Exit removes all three handlers when the application shuts down.
            Application.Current.Exit += HandleExit;

            void HandleExit(object sender, ExitEventArgs e)
            {
                Application.Current.DispatcherUnhandledException -= HandleApp;
                AppDomain.CurrentDomain.UnhandledException -= HandleCurrentDomain;
                Application.Current.Exit -= HandleExit;
            }

            void HandleCurrentDomain(object sender, UnhandledExceptionEventArgs e)
            {
                var ex = e.ExceptionObject as Exception;
                var message = BuildMessages(ex);

                action?.Invoke(ex);

                // A heading line is followed by the collected messages, each on its own line
                // joined with the app's newline characters.
                var msg = "Domain出现异常:" + AppStatics.NewLineChars + AppStatics.NewLineChars.Join(message);
                MessageBox.Show(msg);
            }

            void HandleApp(object sender, DispatcherUnhandledExceptionEventArgs e)
            {
                var message = BuildMessages(e.Exception);

                // The callback runs before the message box, which blocks until it is dismissed.
                action?.Invoke(e.Exception);

                var msg = "App出现异常:" + AppStatics.NewLineChars + AppStatics.NewLineChars.Join(message);
                MessageBox.Show(msg);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Flattens an exception chain: the outer exception adds only its message, each inner one
        /// adds its message and then its stack trace when not blank, so A wrapping B gives
        /// A.Message, B.Message, B.StackTrace.
        /// </summary>
        internal static IEnumerable<string> BuildMessages(Exception exception)
        {
            List<string> errorMessages = new List<string>
                {
                    exception.Message
                };

            // The loop walks InnerException until it is null, covering chains of any depth.
            while ((exception = exception.InnerException!) != null)
            {
                errorMessages.Add(exception.Message);
                if (!exception.StackTrace.IsNullOrBlank())
                {
                    errorMessages.Add(exception.StackTrace);
                }
            }

            return errorMessages;
        }
    }
}
