/*
 * Brackets a batch of object insertions by calling BeginInsertObjects on construction and
 * EndInsertObjects on disposal or finalization.
 */
using System;
using System.Threading;

namespace Grid
{
    public class InsertObjectsNotifier : IDisposable
    {
        private IAddressSpaceInternals _addressSpace;

        public InsertObjectsNotifier(IAddressSpace addressSpace)
        {
            // An address space without the internals interface leaves the field null, so neither
            // call is made.
            _addressSpace = addressSpace as IAddressSpaceInternals;

            if (_addressSpace != null)
                _addressSpace.BeginInsertObjects();
        }
        ~InsertObjectsNotifier()
        {
            Dispose();
        }
        public void Dispose()
        {
            // Swapping the field to null means a repeated Dispose finds null and skips
            // EndInsertObjects.
            IAddressSpaceInternals addressSpace = Interlocked.CompareExchange<IAddressSpaceInternals>(ref _addressSpace, null, _addressSpace);

            if (addressSpace != null)
                addressSpace.EndInsertObjects();

            GC.SuppressFinalize(this);
        }
    }
}
