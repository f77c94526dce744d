/*
 * Two implementations of the storage side of an address space. InstantStoreStrategy turns each
 * change it is told of into a one-item call on the IAddressSpaceStorage it was built with. It then
 * copies back any id the storage wrote into the args. AddressSpaceStorageStub accepts every such
 * call, does nothing with it and answers every query with a fresh empty array. Paired, as
 * AddressSpaceInMemory pairs them, changes go nowhere and the stub writes nothing back into the
 * args.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grid
{
    /// <summary>
    /// Hands each change of an address space to the storage at once. The ids the storage gives
    /// become the ids of the objects and links; temporary links are not stored.
    /// </summary>
    public class InstantStoreStrategy : IAddressSpaceStorageStrategy<IObjectBase, IPropertyBase, ILinkBase>
    {
        /// <summary>
        /// Every callback writes through this one storage; AddressSpaceInMemory hands the same
        /// instance to the address space itself.
        /// </summary>
        private readonly IAddressSpaceStorage _storage;

        public InstantStoreStrategy(IAddressSpaceStorage storage)
        {
            _storage = storage;
        }

        public void ObjectAdded(IObjectBase obj)
        {
            // The first incoming link, if it is a Link, is taken as the link from the parent; with
            // none the object is sent as a root with ParentId 0 and a Contains relation.
            var link = obj.IncomingLinks.FirstOrDefault() as Link;
            // Properties are copied value by value at this moment; later changes reach storage one
            // by one through PropertyChanged.
            var args = new AddObjectArgs
            {
                DefinitionId = obj.Definition.ID,
                Name = obj.Name,
                ParentId = link?.From.Id ?? 0,
                IsRootObject = link == null,
                LinkArgs = new LinkObjectArgs { Relation = link?.Relation ?? Relation.Contains, TimeInstall = DateTime.Now },
                Properties = obj.Properties.Select(p => new PropertyArgs
                {
                    PropertyDefinitionId = p.Definition.ID,
                    Value = p.Value,
                    Timestamp = p.Timestamp,
                    Quality = p.Quality
                }).ToArray()
            };
            // The array holds one item, so the out fields the storage sets on args belong to this
            // object alone.
            _storage.AddObjects(new[] { args });
            // An OutId of 0 means the storage gave no id, and the object keeps the one it has.
            if (args.OutId != 0)
                ((IObject)obj).Id = args.OutId;
            // The parent link takes the storage's link id the same way; a root has no link to
            // update.
            if (link != null && args.OutLinkId != 0)
                link.Id = args.OutLinkId;
        }

        public void ObjectRemoved(IObjectBase obj)
        {
            // Removal is sent as RemoveObjects with an uninstall time; RemoveObjectsForever is not
            // called from here.
            _storage.RemoveObjects(new[] { new RemoveObjectArgs { Id = obj.Id, TimeUninstall = DateTime.Now } });
        }

        public void PropertyChanged(IPropertyBase property)
        {
            // A property with no owner has no object id to store under, so its change is dropped.
            if (property.Owner == null)
                return;
            _storage.UpdateProperties(new[]
            {
                new UpdatePropertyArgs
                {
                    // The stored value is addressed by the owner's id and the definition id, not
                    // by an id of the property.
                    ObjectId = property.Owner.Id,
                    PropertyTypeId = property.Definition.ID,
                    Value = property.Value,
                    Timestamp = property.Timestamp,
                    Quality = property.Quality
                }
            });
        }

        public void LinkAdded(ILinkBase link)
        {
            // Temporary links never reach storage and so never get a link id from it.
            if (link.Relation == Relation.Temporary)
                return;
            var args = new LinkObjectAddArgs { FromId = link.From.Id, ToId = link.To.Id, Relation = link.Relation, TimeInstall = DateTime.Now };
            _storage.LinkObjects(new[] { args });
            // A Link takes OutId as the storage left it, 0 included; other ILinkBase types get no
            // id.
            var stored = link as Link;
            if (stored != null)
                stored.Id = args.OutId;
        }

        public void LinkRemoved(ILinkBase link)
        {
            var stored = link as Link;
            // Only a Link with a nonzero Id is uninstalled, so links that storage never numbered
            // are not sent.
            if (stored != null && stored.Id != 0)
                _storage.UninstallLinks(new[] { new LinkObjectRemoveArgs { LinkId = stored.Id, TimeUninstall = DateTime.Now } });
        }
    }

    /// <summary>
    /// The storage of an address space kept in memory only: it keeps nothing and holds nothing.
    /// </summary>
    public class AddressSpaceStorageStub : IAddressSpaceStorage
    {
        /// <summary>
        /// Kept only as set; no method of the stub reads it.
        /// </summary>
        public string CreateAddressSpaceScript { get; set; }
        /// <summary>
        /// Open and Close do nothing, so the stub needs no order of calls.
        /// </summary>
        public void Open() { }
        public void Close() { }
        public void CreateAddressSpace(bool fast = false) { }
        public void Clear() { }
        /// <summary>
        /// Each query builds a new empty array, so a space over the stub loads no roots, objects,
        /// links, properties or history.
        /// </summary>
        public IEnumerable<ObjectInfo> RootObjects() { return new ObjectInfo[0]; }
        public IEnumerable<ObjectInfo> GetObjects(IEnumerable<int> ids) { return new ObjectInfo[0]; }
        public IEnumerable<ObjectInfo> GetObjectsByTypes(IEnumerable<int> ids) { return new ObjectInfo[0]; }
        public IEnumerable<LinkObjectInfo> GetLinks(int fromObjectId) { return new LinkObjectInfo[0]; }
        public IEnumerable<LinkObjectInfo> GetLinksTo(int toObjectId) { return new LinkObjectInfo[0]; }
        public IEnumerable<LinkObjectFullInfo> GetLinks(IEnumerable<int> fromObjectIds, IEnumerable<Relation> relations) { return new LinkObjectFullInfo[0]; }
        public IEnumerable<LinkObjectFullInfo> GetLinksTo(IEnumerable<int> toObjectIds, IEnumerable<Relation> relations) { return new LinkObjectFullInfo[0]; }
        /// <summary>
        /// Writes are dropped and the out fields in their args are left untouched.
        /// </summary>
        public void AddObjects(IEnumerable<AddObjectArgs> objects) { }
        public void AddProperties(IEnumerable<AddPropertyArgs> properties) { }
        public void LinkObjects(IEnumerable<LinkObjectAddArgs> links) { }
        public void UninstallLinks(IEnumerable<LinkObjectRemoveArgs> links) { }
        public void RemoveLinksForever(IEnumerable<int> linksIds) { }
        public void RemoveObjectsForever(IEnumerable<int> ids) { }
        public void RemoveObjects(IEnumerable<RemoveObjectArgs> args) { }
        public void UpdateObjects(IEnumerable<UpdateObjectArgs> objects) { }
        public void UpdateProperties(IEnumerable<UpdatePropertyArgs> properties) { }
        public void RemoveProperties(IEnumerable<int> ids) { }
        public IEnumerable<PropertyHistory> GetObjectPropertiesHistory(int objectId) { return new PropertyHistory[0]; }
        public IEnumerable<PropertyBase> GetProperties(int objectId) { return new PropertyBase[0]; }
        public IEnumerable<ObjectProperty> GetProperties(IEnumerable<int> objectsIds) { return new ObjectProperty[0]; }
        public IEnumerable<PropertyBase> GetPropertiesValues(IEnumerable<int> propsIds, bool getHistory) { return new PropertyBase[0]; }
    }
}
