/*
 * Sends exceptions raised in derived classes to subscribers of ExceptionOccurredEventHandler with
 * a source name. When nobody subscribes, the constructor flag decides whether the exception is
 * rethrown or dropped.
 */
using System;

namespace IxdaLia.Pure.BaseModels
{
    /// <summary>
    /// 异常通知基类
    /// </summary>
    public abstract class ExceptionBase : DisposableBase
    {
        private readonly bool _throwWhenExceptionOccurredEvent;

        /// <summary>
        /// 发生异常时触发，参数为异常来源与异常
        /// </summary>
        public event Action<string, Exception>? ExceptionOccurredEventHandler;

        /// <param name="throwWhenExceptionOccurredEvent">未设置 ExceptionOccurredEventHandler 时,发生异常，是否抛出</param>
        protected ExceptionBase(bool throwWhenExceptionOccurredEvent)
        {
            _throwWhenExceptionOccurredEvent = throwWhenExceptionOccurredEvent;
        }

        /// <summary>
        /// 以当前类型名为来源通知异常
        /// </summary>
        protected void OnException(Exception exception) => OnException(GetType().Name, exception);

        /// <summary>
        /// 通知异常：有订阅者时交给订阅者，否则按设置重新抛出
        /// </summary>
        protected void OnException(string source, Exception exception)
        {
            // Copying the event into a local keeps a subscriber removed on another thread from
            // nulling the delegate between the check and the call.
            var handler = ExceptionOccurredEventHandler;
            if (handler != null)
            {
                handler(source, exception);
            }
            else if (_throwWhenExceptionOccurredEvent)
            {
                // With no subscriber and the flag false, nothing happens and the caller continues
                // as if no exception occurred.
                throw exception;
            }
        }
    }
}
