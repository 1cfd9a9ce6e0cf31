/*
 * Guard helpers that return the checked value or throw a specific exception type when a value is
 * null, a condition is false or a collection is empty, plus a runner that passes one command to a
 * shell. The runner can optionally wait for the shell and collect its output and exit code. It
 * throws only for a null command. Every later failure is reported through the returned
 * ShellCommandResult.
 */
using IxdaLia.Pure.Exceptions;
using IxdaLia.Pure.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace IxdaLia.Pure.Utils
{
    /// <summary>
    /// 断言与 Shell 工具
    /// </summary>
    public static class AppUtils
    {
        /// <exception cref="ArgumentNullException"></exception>
        public static T AssertNotNull<T>([NotNull] this T? value, [CallerArgumentExpression(nameof(value))] string? name = null)
            => value ?? throw new ArgumentNullException(name);

        /// <exception cref="ArgumentNullException"></exception>
        public static T AssertArgumentNotNull<T>([NotNull] this T? value, [CallerArgumentExpression(nameof(value))] string? name = null)
            => value ?? throw new ArgumentNullException(name);

        /// <exception cref="AssertionException"></exception>
        public static void Assert(this bool condition, string message)
        {
            // The message-only overload always throws AssertionException; the next overload throws
            // whatever exception the caller built.
            if (!condition) throw new AssertionException(message);
        }

        /// <summary>
        /// 条件不成立时抛出给定的异常
        /// </summary>
        public static void Assert(this bool condition, Exception exception)
        {
            if (!condition) throw exception;
        }

        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static void AssertDataValidation(this bool condition, string message)
        {
            // The parameter name is null, so only the message identifies the failing data.
            if (!condition) throw new ArgumentOutOfRangeException(null, message);
        }

        /// <exception cref="OperationValidationException"></exception>
        public static void AssertOperationValidation(this bool condition, string message)
        {
            if (!condition) throw new OperationValidationException(message);
        }

        /// <exception cref="ArgumentNullException">集合为 null</exception>
        /// <exception cref="ArgumentException">集合为空</exception>
        public static void AssertNotEmpty<T>([NotNull] this IEnumerable<T>? collection, string name)
        {
            // Null and empty are told apart: null gives ArgumentNullException, an empty sequence
            // gives ArgumentException, and both carry name.
            if (collection is null) throw new ArgumentNullException(name);
            if (!collection.Any()) throw new ArgumentException($"{name}不允许为空", name);
        }

        /// <summary>
        /// 通过 Shell 执行命令
        /// </summary>
        /// <param name="command">命令行</param>
        /// <param name="createNoWindow">是否不显示窗口</param>
        /// <param name="waitForExit">是否等待退出并收集输出；不等待时只要进程启动即成功</param>
        /// <param name="shell">Shell 程序，默认 Windows 为 cmd.exe，其他系统为 /bin/sh</param>
        public static async Task<ShellCommandResult> ExecuteShellCommandAsync(string command, bool createNoWindow = true, bool waitForExit = true, string? shell = null)
        {
            AssertNotNull(command, nameof(command));
            // An explicit shell is kept as given; otherwise the shell is chosen by operating
            // system.
            shell ??= OperatingSystem.IsWindows() ? "cmd.exe" : "/bin/sh";
            // Output and error are redirected only when waitForExit is set, because only that path
            // reads them.
            var startInfo = new ProcessStartInfo(shell)
            {
                UseShellExecute = false,
                CreateNoWindow = createNoWindow,
                RedirectStandardOutput = waitForExit,
                RedirectStandardError = waitForExit,
            };
            // cmd.exe 不认 \" 转义（如 msiexec /i "路径"），命令原样跟在 /c 之后；其他 Shell 按一个参数传入
            if (shell.EndsWith("cmd.exe", StringComparison.OrdinalIgnoreCase)) startInfo.Arguments = "/c " + command;
            else { startInfo.ArgumentList.Add("-c"); startInfo.ArgumentList.Add(command); }
            // Starts with IsSuccess false, ExitCode null and empty texts, which is what every
            // early return and the catch leave behind.
            var result = new ShellCommandResult();
            try
            {
                // Process.Start returns null when no new process was started; the result then
                // stays unsuccessful with no error text.
                using var process = Process.Start(startInfo);
                if (process is null)
                {
                    return result;
                }
                // Without waiting, success means only that the process started. ExitCode stays
                // null, and the using disposes the Process object without stopping the child.
                if (!waitForExit)
                {
                    result.IsSuccess = true;
                    return result;
                }
                // Both streams are read concurrently before waiting, so a child that fills one
                // pipe while the other is being drained cannot stall the wait.
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                await process.WaitForExitAsync().ConfigureAwait(false);
                result.Output = await output.ConfigureAwait(false);
                result.Error = await error.ConfigureAwait(false);
                // Read only after the exit has been awaited; zero counts as success, any other
                // value as failure.
                result.ExitCode = process.ExitCode;
                result.IsSuccess = process.ExitCode == 0;
            }
            catch (Exception ex)
            {
                // Covers failures such as a missing shell. Error holds the exception message,
                // IsSuccess stays false and ExitCode stays null.
                result.Error = ex.Message;
            }
            return result;
        }
    }
}
