/*
 * Wraps an asynchronous start that can run once or on every call. StartAsync checks disposal,
 * returns early when startOnce is set and an earlier start finished, and otherwise awaits the
 * derived StartAsyncCore.
 */
using System.Threading.Tasks;

namespace IxdaLia.Pure.BaseModels
{
    /// <summary>
    /// 可启动对象基类
    /// </summary>
    /// <typeparam name="T">名称的类型</typeparam>
    /// <remarks>异常以<see cref="Name"/>为来源通过OnException通知</remarks>
    public abstract class StarterBase<T> : ExceptionBase
    {
        private readonly bool _startOnce;
        /// <summary>
        /// Set only after StartAsyncCore completes, so a start that throws leaves it false and the
        /// next StartAsync runs the core again.
        /// </summary>
        private bool _isStarted;

        /// <param name="startOnce">是否只在第一次StartAsync时执行启动；为false时每次StartAsync都执行</param>
        /// <param name="throwWhenExceptionOccurredEvent">未设置 ExceptionOccurredEventHandler 时,发生异常，是否抛出</param>
        protected StarterBase(bool startOnce, bool throwWhenExceptionOccurredEvent) : base(throwWhenExceptionOccurredEvent)
        {
            _startOnce = startOnce;
        }

        /// <summary>
        /// 名称
        /// </summary>
        public abstract T Name { get; }

        /// <summary>
        /// 启动
        /// </summary>
        /// <exception cref="System.ObjectDisposedException">已释放资源</exception>
        public async Task StartAsync()
        {
            CheckDispose();
            if (_startOnce && _isStarted)
            {
                return;
            }
            // ConfigureAwait(false) lets the remainder resume without returning to the caller's
            // synchronization context.
            await StartAsyncCore().ConfigureAwait(false);
            _isStarted = true;
        }

        /// <summary>
        /// 启动的实现
        /// </summary>
        protected abstract Task StartAsyncCore();
    }
}
