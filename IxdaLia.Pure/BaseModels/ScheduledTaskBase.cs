using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxdaLia.Pure.BaseModels
{
    /// <summary>
    /// 定时任务基类
    /// </summary>
    /// <remarks>
    /// 构造时启动后台循环，CanExecute为true时每隔IntervalMills毫秒执行一次Execute。
    /// 循环在派生类构造完成前就已开始，重写的成员须能应对字段尚未赋值的情况。
    /// 释放时停止计时并等待循环结束；CanExecute仍为true时循环不等待间隔继续执行。
    /// </remarks>
    public abstract class ScheduledTaskBase : DisposableBase
    {
        private volatile bool _isRunning = true;
        private readonly ManualResetEventSlim _stopSignal = new ManualResetEventSlim(false);
        private readonly Task _loopTask;

        protected ScheduledTaskBase()
        {
            _loopTask = Task.Run(Loop);
        }

        /// <summary>
        /// 是否继续执行，释放开始后为false
        /// </summary>
        protected virtual bool CanExecute => _isRunning;

        /// <summary>
        /// 执行间隔（毫秒）
        /// </summary>
        protected virtual int IntervalMills => 1000;

        /// <summary>
        /// 定时执行的内容
        /// </summary>
        protected abstract void Execute();

        private void Loop()
        {
            while (CanExecute)
            {
                // The stop signal cuts the wait short, so a stopping task drains without delay.
                _stopSignal.Wait(IntervalMills);
                try
                {
                    Execute();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"定时任务执行失败: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// 停止循环并等待其结束
        /// </summary>
        protected override void DisposeCore()
        {
            _isRunning = false;
            _stopSignal.Set();
            _loopTask.Wait();
            _stopSignal.Dispose();
            base.DisposeCore();
        }
    }
}
