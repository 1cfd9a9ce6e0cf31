/*
 * Times from construction or the last Reset and passes the message and elapsed time to the
 * callback on each Stop, and once more on Dispose. Stop does not restart the clock, so each report
 * measures from the same start.
 */
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Extensions;
using System;

namespace IxdaLia.Pure.Utils
{
    public class StopWatcher : DisposableBase
    {
        private DateTime _start;
        private readonly string _message;

        private Action<string, TimeSpan> _action;

        /// <summary>
        /// 获取当前所花费的时间
        /// </summary>
        public TimeSpan TotalTime
        {
            get; private set;
        }

        public StopWatcher(string message, Action<string, TimeSpan> action)
        {
            _message = AppUtils.AssertNotNull(message, nameof(message));
            _action = AppUtils.AssertNotNull(action, nameof(action));
            _start = DateTime.Now;
        }

        /// <summary>
        /// 重置时间
        /// </summary>
        public void Reset()
        {
            CheckDispose();
            _start = DateTime.Now;
        }

        /// <summary>
        /// 停止计时
        /// </summary>
        public void Stop()
        {
            CheckDispose();
            // TotalTime is only updated here. For example, calling Stop at 2 s and again at 5 s
            // after the start reports 2 s and then 5 s.
            _action?.Invoke(_message, TotalTime = DateTime.Now - _start);
        }

        protected override void DisposeCore()
        {
            // Disposing reports the elapsed time once more through the callback before the
            // callback is cleared.
            Stop();
            _action = null;
            base.DisposeCore();
        }
    }
}
