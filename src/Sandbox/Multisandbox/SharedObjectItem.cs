/*
 * Pairs a copy of a shared object with the id of the plugins address space holding it.
 */
using OPCBase;

namespace Sandbox.Multisandbox
{
    public class SharedObjectItem
    {
        public SharedObjectItem(IObject sharedObject, int addressSpaceId)
        {
            SharedObject = sharedObject;
            AddressSpaceId = addressSpaceId;
        }

        public IObject SharedObject { get; private set; }
        
        public int AddressSpaceId { get; private set; }
    }
}
