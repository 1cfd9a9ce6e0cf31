/*
 * Tests ObjectPool handing out Item objects whose Dispose returns them to the pool. Item counts
 * real cleanups, so a test can tell a return to the pool from a true disposal. Policy fixes the
 * capacity and the expiry sweep interval, and through a queue it sets each new item's recycle
 * period. The tests cover reuse order, the capacity cap, disposing the pool and the sweep.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using IxdaLia.Pure.Utils.ObjectPool;
using Xunit;

namespace IxdaLia.Tests
{
    public class ObjectPoolTests
    {
        private sealed class Item : AbstractRecyclable<Item>
        {
            public Item() { }
            public Item(uint periodSecond) : base(periodSecond) { }
            public int CleanUps;
            protected override void DisposeCore() { CleanUps++; base.DisposeCore(); }
        }

        private sealed class Policy : AbstractPooledObjectPolicy<Item>
        {
            public readonly Queue<uint> Periods = new Queue<uint>();
            public Policy(int capacity, uint expireSeconds) { Capacity = capacity; ExpireIntervalSeconds = expireSeconds; }
            /// <summary>
            /// Periods are dequeued in creation order, so queued values go to the first items made
            /// and later items get 300.
            /// </summary>
            public override Item Create() => new Item(Periods.Count > 0 ? Periods.Dequeue() : 300);
        }

        [Fact]
        public void DisposedObjectsReturnAndAreHandedOutAgainUndisposed()
        {
            using var pool = new ObjectPool<Item>(new DefaultPooledObjectPolicy<Item>());
            Item a = pool.OfferObject(), b = pool.OfferObject();
            Assert.NotSame(a, b);
            a.Dispose(); // into the fast slot
            b.Dispose(); // into the queue
            // Only the queued b is enumerated; a, held in the fast slot, is not.
            Assert.Equal(new[] { b }, pool);
            for (int round = 0; round < 2; round++)
            {
                Item x = pool.OfferObject(), y = pool.OfferObject();
                Assert.Same(a, x);
                Assert.Same(b, y);
                Assert.False(x.IsDisposed || y.IsDisposed);
                x.Dispose();
                y.Dispose();
                // Reuse cleared IsDisposed; returning the object sets it again while the object
                // stays recyclable.
                Assert.True(x.IsDisposed && x.CanRecycle);
            }
        }

        [Fact]
        public void CapacityCapsWhatIsKeptAndDisposingThePoolDropsIt()
        {
            var pool = new ObjectPool<Item>(new Policy(2, 300));
            Item a = pool.OfferObject(), b = pool.OfferObject(), c = pool.OfferObject();
            a.Dispose();
            b.Dispose();
            c.Dispose();
            Assert.True(a.CanRecycle && b.CanRecycle);
            // With capacity 2, a and b are kept and c is cleaned up once for real. Count reads 1
            // even though both a and b are kept.
            Assert.False(c.CanRecycle);
            Assert.Equal((1, true), (c.CleanUps, c.IsDisposed));
            Assert.Equal(1, pool.Count);

            Assert.Same(a, pool.OfferObject());
            pool.Dispose();
            // Disposing the pool truly disposes the queued b, which can then no longer be
            // recycled, and the pool refuses further offers.
            Assert.True(b.IsDisposed && !b.CanRecycle);
            Assert.Throws<ObjectDisposedException>(() => pool.OfferObject());
        }

        [Fact]
        public void ExpirySweepDropsOnlyExpiredObjects()
        {
            // The expiry interval is 1 s. a and kept get period 300 and expired gets 0, so the
            // sweep should drop only expired.
            var policy = new Policy(8, 1);
            policy.Periods.Enqueue(300);
            policy.Periods.Enqueue(0);
            using var pool = new ObjectPool<Item>(policy);
            Item a = pool.OfferObject(), expired = pool.OfferObject(), kept = pool.OfferObject();
            a.Dispose();
            expired.Dispose();
            kept.Dispose();
            Assert.True(SpinWait.SpinUntil(() => !expired.CanRecycle, 5000));
            Assert.Equal(new[] { kept }, pool);
            Assert.Equal(1, pool.Count);
            Assert.Same(a, pool.OfferObject());
            Assert.Same(kept, pool.OfferObject());
        }
    }
}
