/*
 * Wraps ReaderWriterLockSlim acquisition in disposable structs, so a read or write lock can be
 * held for the span of a using block. The constructor blocks until the lock is entered, and
 * Dispose exits it.
 */
using System;
using System.Threading;
using IxdaLia.Pure.Utils;

namespace IxdaLia.Pure.Extensions
{
    public static class ReaderWriterLockSlimExtensions
    {
         public static IDisposable GetReadLock(this ReaderWriterLockSlim readerWriterLockSlim)
                    => new ReadLock(readerWriterLockSlim);
        public static IDisposable GetWriteLock(this ReaderWriterLockSlim readerWriterLockSlim)
        => new WriteLock(readerWriterLockSlim);
        
    }

    /// <summary>
    /// Dispose each instance once, on the thread that entered the lock. A copy shares the same
    /// lock, so disposing both exits twice.
    /// </summary>
    public struct ReadLock : IDisposable
    {
        private readonly ReaderWriterLockSlim m_locks;

        public ReadLock(ReaderWriterLockSlim locks)
        {
            this.m_locks = locks.AssertNotNull();
            this.m_locks.EnterReadLock();
        }

        public void Dispose()
        {
            this.m_locks.ExitReadLock();
        }
    }

    public struct WriteLock : IDisposable
    {
        private readonly ReaderWriterLockSlim m_locks;

        public WriteLock(ReaderWriterLockSlim locks)
        {
            this.m_locks = locks.AssertNotNull();
            this.m_locks.EnterWriteLock();
        }

        public void Dispose()
        {
            this.m_locks.ExitWriteLock();
        }
    }
}
