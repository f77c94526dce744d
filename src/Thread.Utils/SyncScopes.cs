using System;

namespace Thread.Utils
{
    /// <summary>
    /// An upgradeable-read section that lasts until Dispose.
    /// </summary>
    public sealed class UpgradeableReadSync : IDisposable
    {
        private ISynchronizable _sync;

        public UpgradeableReadSync(ISynchronizable sync)
        {
            sync.BeginUpgradeableRead();
            _sync = sync;
        }

        public void Dispose()
        {
            _sync?.EndUpgradeableRead();
            _sync = null;
        }
    }

    /// <summary>
    /// A write section that lasts until Dispose.
    /// </summary>
    public sealed class WriteSync : IDisposable
    {
        private ISynchronizable _sync;

        public WriteSync(ISynchronizable sync)
        {
            sync.BeginWrite();
            _sync = sync;
        }

        public void Dispose()
        {
            _sync?.EndWrite();
            _sync = null;
        }
    }
}
