namespace Grid
{
    /// <summary>
    /// An address space that keeps nothing beyond the process: its storage is the stub.
    /// </summary>
    public class AddressSpaceInMemory : AddressSpace
    {
        public AddressSpaceInMemory(IDictionary dictionary, IObjectFactory objectFactory, IPropertyFactory propertyFactory)
            : this(dictionary, objectFactory, propertyFactory, new AddressSpaceStorageStub())
        {
        }

        private AddressSpaceInMemory(IDictionary dictionary, IObjectFactory objectFactory, IPropertyFactory propertyFactory, IAddressSpaceStorage storage)
            : base(dictionary, objectFactory, propertyFactory, storage, new InstantStoreStrategy(storage))
        {
        }
    }
}
