/*
 * Wraps SemaphoreSlim waits so that a caller can hold one count for the span of a using block.
 * Every Lock and LockAsync overload waits first and then hands the semaphore to GetDispose, which
 * builds a DisposeAction whose action calls Release. Overloads without a timeout pass no flag,
 * since their wait either takes a count or throws. The timed overloads pass the bool from the
 * wait, so a false result turns into a TimeoutException. The count stays taken until the handle is
 * disposed.
 */
using IxdaLia.Pure.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxdaLia.Pure.Extensions
{
    public static class SemaphoreSlimExtensions
    {
        /// <summary>
        /// The semaphore is acquired before the handle exists. Disposing the handle releases one
        /// count.
        /// </summary>
        public static async Task<IDisposable> LockAsync(this SemaphoreSlim semaphoreSlim)
        {
            await semaphoreSlim.WaitAsync();
            return semaphoreSlim.GetDispose();
        }

        public static async Task<IDisposable> LockAsync(this SemaphoreSlim semaphoreSlim, CancellationToken cancellationToken)
        {
            // If the token is cancelled, WaitAsync throws OperationCanceledException and takes no
            // count, so no handle is created and nothing needs releasing.
            await semaphoreSlim.WaitAsync(cancellationToken);
            return semaphoreSlim.GetDispose();
        }

        public static async Task<IDisposable> LockAsync(this SemaphoreSlim semaphoreSlim, int millisecondsTimeout)
        {
            // WaitAsync returns false once the timeout passes. For example, a timeout of 0 with no
            // free count gives false at once, and GetDispose then throws. A timeout of -1 waits
            // without limit.
            var taken = await semaphoreSlim.WaitAsync(millisecondsTimeout);
            return semaphoreSlim.GetDispose(taken);
        }

        public static async Task<IDisposable> LockAsync(this SemaphoreSlim semaphoreSlim, int millisecondsTimeout, CancellationToken cancellationToken)
        {
            var taken = await semaphoreSlim.WaitAsync(millisecondsTimeout, cancellationToken);
            return semaphoreSlim.GetDispose(taken);
        }

        public static async Task<IDisposable> LockAsync(this SemaphoreSlim semaphoreSlim, TimeSpan timeout)
        {
            var taken = await semaphoreSlim.WaitAsync(timeout);
            return semaphoreSlim.GetDispose(taken);
        }

        public static async Task<IDisposable> LockAsync(this SemaphoreSlim semaphoreSlim, TimeSpan timeout, CancellationToken cancellationToken)
        {
            var taken = await semaphoreSlim.WaitAsync(timeout, cancellationToken);
            return semaphoreSlim.GetDispose(taken);
        }

        /// <summary>
        /// Blocks the calling thread until a count is free, whereas the LockAsync overloads await
        /// it instead.
        /// </summary>
        public static IDisposable Lock(this SemaphoreSlim semaphoreSlim)
        {
            semaphoreSlim.Wait();
            return semaphoreSlim.GetDispose();
        }

        public static IDisposable Lock(this SemaphoreSlim semaphoreSlim, CancellationToken cancellationToken)
        {
            semaphoreSlim.Wait(cancellationToken);
            return semaphoreSlim.GetDispose();
        }

        public static IDisposable Lock(this SemaphoreSlim semaphoreSlim, int millisecondsTimeout)
        {
            // As in the async form, a false result here ends in a TimeoutException rather than a
            // handle.
            var taken = semaphoreSlim.Wait(millisecondsTimeout);
            return semaphoreSlim.GetDispose(taken);
        }

        public static IDisposable Lock(this SemaphoreSlim semaphoreSlim, int millisecondsTimeout, CancellationToken cancellationToken)
        {
            var taken = semaphoreSlim.Wait(millisecondsTimeout, cancellationToken);
            return semaphoreSlim.GetDispose(taken);
        }

        public static IDisposable Lock(this SemaphoreSlim semaphoreSlim, TimeSpan timeout)
        {
            // A negative TimeSpan other than -1 millisecond makes Wait throw
            // ArgumentOutOfRangeException before any count is taken.
            var taken = semaphoreSlim.Wait(timeout);
            return semaphoreSlim.GetDispose(taken);
        }

        public static IDisposable Lock(this SemaphoreSlim semaphoreSlim, TimeSpan timeout, CancellationToken cancellationToken)
        {
            // Cancellation and timeout both stop this call before GetDispose returns a handle: the
            // first throws from Wait, the second through the false flag.
            var taken = semaphoreSlim.Wait(timeout, cancellationToken);
            return semaphoreSlim.GetDispose(taken);
        }

        /// <summary>
        /// The handle releases once, on its first Dispose. A timed-out wait throws TimeoutException
        /// instead, so no handle is handed out without the count and nothing is released for it.
        /// </summary>
        private static IDisposable GetDispose(this SemaphoreSlim semaphoreSlim, bool taken = true) => taken ? new DisposeAction(() => { semaphoreSlim.Release(); }) : throw new TimeoutException("等待信号量超时");
    }
}
