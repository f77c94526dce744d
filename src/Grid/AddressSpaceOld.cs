namespace Grid
{
    /// <summary>
    /// The address space as the older generation names it (004's InsertObjectsNotifierOld opens
    /// and closes its batches); it is the same space.
    /// </summary>
    public class AddressSpaceOld : AddressSpace
    {
        public AddressSpaceOld(IDictionary dictionary, IObjectFactory objectFactory, IPropertyFactory propertyFactory,
            IAddressSpaceStorage storage, IAddressSpaceStorageStrategy<IObjectBase, IPropertyBase, ILinkBase> storageStrategy)
            : base(dictionary, objectFactory, propertyFactory, storage, storageStrategy)
        {
        }
    }
}
