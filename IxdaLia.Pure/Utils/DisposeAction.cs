/*
 * Wraps an action so it runs on the first Dispose only, even when several threads call Dispose at
 * once.
 */
using System;
using System.Threading;

namespace IxdaLia.Pure.Utils
{
    /// <summary>
    /// 释放时执行指定动作
    /// </summary>
    /// <remarks>动作只在第一次Dispose时执行</remarks>
    public sealed class DisposeAction : IDisposable
    {
        /// <summary>
        /// Set once in the constructor and cleared atomically by Dispose; null means the action has
        /// already been claimed.
        /// </summary>
        private Action? _action;

        /// <param name="action">释放时执行的动作</param>
        /// <exception cref="ArgumentNullException">动作为null</exception>
        public DisposeAction(Action action)
        {
            _action = AppUtils.AssertNotNull(action, nameof(action));
        }

        /// <summary>
        /// 执行动作
        /// </summary>
        public void Dispose() => Interlocked.Exchange(ref _action, null)?.Invoke();
    }
}
