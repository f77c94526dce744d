/*
 * Exercises the Thread.Utils sync objects and weak event handler. Each sync check holds one lock
 * on the test thread and starts a task that needs the opposing lock. A short timed wait must
 * expire while the lock is held, and the task must finish once it is released. The weak handler is
 * fired at a live subscriber, then at one already collected.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Thread.Utils;
using Xunit;

namespace Grid.Tests.Libraries
{
    public class ThreadUtilsTests
    {
        [Fact]
        public void SlimSyncKeepsWritersAndReadersApart()
        {
            var sync = new SlimSyncFactory().Create();
            var written = new ManualResetEventSlim();
            sync.BeginRead();
            Task.Run(() => { using (new WriteSync(sync)) written.Set(); });
            // The 200 ms wait must expire while the read is held; the 5000 ms wait after EndRead
            // only bounds how long the writer may take.
            Assert.False(written.Wait(200));
            sync.EndRead();
            Assert.True(written.Wait(5000));

            var read = new ManualResetEventSlim();
            sync.BeginWrite();
            Task.Run(() => { using (new UpgradeableReadSync(sync)) read.Set(); });
            Assert.False(read.Wait(200));
            sync.EndWrite();
            Assert.True(read.Wait(5000));
        }

        private class Subscriber
        {
            public int Calls;

            public void OnEvent(object sender, EventArgs e)
            {
                Calls++;
            }
        }

        [Fact]
        public void WeakEventHandlerDropsACollectedSubscriber()
        {
            var live = new Subscriber();
            new WeakEventHandler<EventArgs>(live.OnEvent).Handler(this, EventArgs.Empty);
            Assert.Equal(1, live.Calls);

            // Made on a thread of its own, so that no stack slot of this one keeps it alive.
            EventHandler<EventArgs> handler = null;
            WeakReference subscriber = null;
            var maker = new System.Threading.Thread(() =>
            {
                var gone = new Subscriber();
                handler = new WeakEventHandler<EventArgs>(gone.OnEvent).Handler;
                subscriber = new WeakReference(gone);
            });
            maker.Start();
            maker.Join();
            // Collect, run finalizers, then collect again so that IsAlive turns false; the last
            // handler call must then complete without throwing.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            Assert.False(subscriber.IsAlive);
            handler(this, EventArgs.Empty);
        }
    }
}
