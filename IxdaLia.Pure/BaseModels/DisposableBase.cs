using System;

namespace IxdaLia.Pure.BaseModels
{
    /// <summary>
    /// 可释放对象基类
    /// </summary>
    /// <remarks>
    /// Dispose runs DisposeCore once. The flag is set only after DisposeCore returns, so code that
    /// DisposeCore runs (saving, for example) may still call CheckDispose.
    /// </remarks>
    public abstract class DisposableBase : IDisposable
    {
        /// <summary>
        /// 是否已释放
        /// </summary>
        public bool IsDisposed { get; protected set; }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            DisposeCore();
            IsDisposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 释放资源的实现
        /// </summary>
        protected virtual void DisposeCore()
        {
        }

        /// <summary>
        /// 检查是否已释放
        /// </summary>
        /// <exception cref="ObjectDisposedException"></exception>
        protected void CheckDispose()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }
    }
}
