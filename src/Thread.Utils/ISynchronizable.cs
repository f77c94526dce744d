namespace Thread.Utils
{
    /// <summary>
    /// Read, upgradeable-read and write sections over one shared resource: readers run together,
    /// a writer runs alone, and one upgradeable reader may turn into the writer.
    /// </summary>
    public interface ISynchronizable
    {
        void BeginRead();
        void EndRead();
        void BeginUpgradeableRead();
        void EndUpgradeableRead();
        void BeginWrite();
        void EndWrite();
    }
}
