// Stand-in for WPF's System.Windows.Data.BindingOperations (PresentationFramework), which Mono does not
// have: the journal viewer's MainViewModel calls it in its constructor. It keeps each collection's lock,
// as WPF does for the views that bind to the collection.
using System.Collections;
using System.Runtime.CompilerServices;

namespace System.Windows.Data
{
    public static class BindingOperations
    {
        private static readonly ConditionalWeakTable<IEnumerable, object> _locks = new ConditionalWeakTable<IEnumerable, object>();

        public static void EnableCollectionSynchronization(IEnumerable collection, object lockObject)
        {
            _locks.Remove(collection);
            _locks.Add(collection, lockObject);
        }
    }
}
