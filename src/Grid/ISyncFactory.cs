using Thread.Utils;

namespace Grid
{
    /// <summary>
    /// Makes the lock of each new object or property.
    /// </summary>
    public interface ISyncFactory
    {
        ISynchronizable Create();
    }
}
