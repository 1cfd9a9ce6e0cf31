/*
 * Runs a delegate while holding a Monitor lock on source, and the lock is released even if the
 * delegate throws. The generic overloads pass source into the delegate. Only code locking the same
 * object is excluded, and a null source throws.
 */
using System;

namespace IxdaLia.Pure.Extensions
{
    public static class LockExtensions
    {
        public static void Locking(this object source, Action action)
        {
            lock (source)
            {
                action();
            }
        }
        
        public static void Locking<T>(this T source, Action<T> action) where T : class
        {
            lock (source)
            {
                action(source);
            }
        }
        
        public static TResult Locking<TResult>(this object source, Func<TResult> func)
        {
            lock (source)
            {
                return func();
            }
        }

        public static TResult Locking<T, TResult>(this T source, Func<T, TResult> func) where T : class
        {
            lock (source)
            {
                return func(source);
            }
        }
    }
}
