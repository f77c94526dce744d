using System.Threading;

namespace Thread.Utils
{
    /// <summary>
    /// ISynchronizable on a ReaderWriterLockSlim. Sections may nest in one thread.
    /// </summary>
    public class SlimSync : ISynchronizable
    {
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public void BeginRead() { _lock.EnterReadLock(); }
        public void EndRead() { _lock.ExitReadLock(); }
        public void BeginUpgradeableRead() { _lock.EnterUpgradeableReadLock(); }
        public void EndUpgradeableRead() { _lock.ExitUpgradeableReadLock(); }
        public void BeginWrite() { _lock.EnterWriteLock(); }
        public void EndWrite() { _lock.ExitWriteLock(); }
    }

    /// <summary>
    /// Gives every object its own SlimSync.
    /// </summary>
    public class SlimSyncFactory : Grid.ISyncFactory
    {
        public ISynchronizable Create()
        {
            return new SlimSync();
        }
    }
}
