using System.Threading;

namespace Grid
{
    /// <summary>
    /// Ids and handles of the objects of this process, counted from 1. A storage may give an
    /// object another id later (IObject.Id).
    /// </summary>
    public static class ObjectIdGenerator
    {
        private static readonly IdCounter Ids = new IdCounter(), Handles = new IdCounter();

        public static int GetId() => Ids.Next();
        public static int GetHandle() => Handles.Next();
    }

    /// <summary>
    /// Ids and handles of the properties of this process, counted from 1.
    /// </summary>
    public static class PropertyIdGenerator
    {
        private static readonly IdCounter Ids = new IdCounter(), Handles = new IdCounter();

        public static int GetId() => Ids.Next();
        public static int GetHandle() => Handles.Next();
    }

    internal sealed class IdCounter
    {
        private int _last;

        public int Next() => Interlocked.Increment(ref _last);
    }
}
