/*
 * Brackets a run of object inserts on an address space: construction calls BeginInsertObjects, and
 * the first Dispose or finalization calls EndInsertObjects.
 */
using System;
using System.Threading;

namespace Grid
{
    internal class InsertObjectsNotifierOld : IDisposable
    {
        private AddressSpaceOld _addressSpace;
        public InsertObjectsNotifierOld(AddressSpaceOld addressSpace)
        {
            _addressSpace = addressSpace;
            if (_addressSpace != null)
            {
                _addressSpace.BeginInsertObjects();
            }
        }
        ~InsertObjectsNotifierOld()
        {
            Dispose();
        }
        public void Dispose()
        {
            // Swapping the field to null lets only the first caller get a non-null value, so
            // EndInsertObjects runs at most once.
            var addressSpace = Interlocked.CompareExchange(ref _addressSpace, null, _addressSpace);
            if (addressSpace != null)
            {
                addressSpace.EndInsertObjects();
            }
            GC.SuppressFinalize(this);
        }
    }
}
