using System;
using System.Collections.Generic;

namespace Grid
{
    /// <summary>
    /// Where an address space keeps its objects, links and properties (002's
    /// DbAddressSpaceStorage keeps them in a database).
    /// </summary>
    public interface IAddressSpaceStorage
    {
        string CreateAddressSpaceScript { get; set; }
        void Open();
        void Close();
        void CreateAddressSpace(bool fast = false);
        void Clear();
        IEnumerable<ObjectInfo> RootObjects();
        IEnumerable<ObjectInfo> GetObjects(IEnumerable<int> ids);
        IEnumerable<ObjectInfo> GetObjectsByTypes(IEnumerable<int> ids);
        IEnumerable<LinkObjectInfo> GetLinks(int fromObjectId);
        IEnumerable<LinkObjectInfo> GetLinksTo(int toObjectId);
        IEnumerable<LinkObjectFullInfo> GetLinks(IEnumerable<int> fromObjectIds, IEnumerable<Relation> relations);
        IEnumerable<LinkObjectFullInfo> GetLinksTo(IEnumerable<int> toObjectIds, IEnumerable<Relation> relations);
        void AddObjects(IEnumerable<AddObjectArgs> objects);
        void AddProperties(IEnumerable<AddPropertyArgs> properties);
        void LinkObjects(IEnumerable<LinkObjectAddArgs> links);
        void UninstallLinks(IEnumerable<LinkObjectRemoveArgs> links);
        void RemoveLinksForever(IEnumerable<int> linksIds);
        void RemoveObjectsForever(IEnumerable<int> ids);
        void RemoveObjects(IEnumerable<RemoveObjectArgs> args);
        void UpdateObjects(IEnumerable<UpdateObjectArgs> objects);
        void UpdateProperties(IEnumerable<UpdatePropertyArgs> properties);
        void RemoveProperties(IEnumerable<int> ids);
        IEnumerable<PropertyHistory> GetObjectPropertiesHistory(int objectId);
        IEnumerable<PropertyBase> GetProperties(int objectId);
        IEnumerable<ObjectProperty> GetProperties(IEnumerable<int> objectsIds);
        IEnumerable<PropertyBase> GetPropertiesValues(IEnumerable<int> propsIds, bool getHistory);
    }

    /// <summary>
    /// When an address space's changes reach its storage: the space reports each change here.
    /// </summary>
    public interface IAddressSpaceStorageStrategy<TObject, TProperty, TLink>
    {
        void ObjectAdded(TObject obj);
        void ObjectRemoved(TObject obj);
        void PropertyChanged(TProperty property);
        void LinkAdded(TLink link);
        void LinkRemoved(TLink link);
    }

    public class ObjectInfo
    {
        public int Id { get; set; }
        public int DefinitionId { get; set; }
        public string Name { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime? TimeDeleted { get; set; }
    }

    /// <summary>
    /// How a new link joins two objects.
    /// </summary>
    public class LinkObjectArgs
    {
        public Relation Relation { get; set; }
        public double Coef { get; set; }
        public DateTime TimeInstall { get; set; }
    }

    /// <summary>
    /// One install period of a link; ObjectId is the other end.
    /// </summary>
    public class LinkObjectInfo : LinkObjectArgs
    {
        public int LinkId { get; set; }
        public int ObjectId { get; set; }
        public DateTime? TimeUninstall { get; set; }
    }

    public class LinkObjectFullInfo : LinkObjectInfo
    {
        public int FromId { get; set; }
    }

    /// <summary>
    /// A stored property value.
    /// </summary>
    public class PropertyBase
    {
        public int Id { get; set; }
        public int DefinitionId { get; set; }
        public object Value { get; set; }
        public DateTime Timestamp { get; set; }
        public Quality Quality { get; set; }
    }

    public class ObjectProperty : PropertyBase
    {
        public int OwnerId { get; set; }
    }

    public class PropertyHistory
    {
        public int Id { get; set; }
        public object Value { get; set; }
        public DateTime Timestamp { get; set; }
        public Quality Quality { get; set; }
    }

    /// <summary>
    /// A property to add; the storage sets OutId to its new id.
    /// </summary>
    public class PropertyArgs
    {
        public int PropertyDefinitionId { get; set; }
        public object Value { get; set; }
        public DateTime Timestamp { get; set; }
        public Quality Quality { get; set; }
        public int OutId { get; set; }
    }

    public class AddPropertyArgs : PropertyArgs
    {
        public int ParentId { get; set; }
    }

    /// <summary>
    /// An object to add, with the link from its parent unless it is a root; the storage sets
    /// OutId and OutLinkId.
    /// </summary>
    public class AddObjectArgs
    {
        public int DefinitionId { get; set; }
        public string Name { get; set; }
        public int ParentId { get; set; }
        public bool IsRootObject { get; set; }
        public LinkObjectArgs LinkArgs { get; set; }
        public IEnumerable<PropertyArgs> Properties { get; set; }
        public int OutId { get; set; }
        public int OutLinkId { get; set; }
    }

    public class UpdateObjectArgs
    {
        public int Id { get; set; }
        public string NewName { get; set; }
    }

    public class RemoveObjectArgs
    {
        public int Id { get; set; }
        public DateTime TimeUninstall { get; set; }
    }

    public class UpdatePropertyArgs
    {
        public int ObjectId { get; set; }
        public int PropertyTypeId { get; set; }
        public object Value { get; set; }
        public DateTime Timestamp { get; set; }
        public Quality Quality { get; set; }
    }

    /// <summary>
    /// A link to add; the storage sets OutId.
    /// </summary>
    public class LinkObjectAddArgs
    {
        public int FromId { get; set; }
        public int ToId { get; set; }
        public Relation Relation { get; set; }
        public double Coef { get; set; }
        public DateTime TimeInstall { get; set; }
        public int OutId { get; set; }
    }

    public class LinkObjectRemoveArgs
    {
        public int LinkId { get; set; }
        public DateTime TimeUninstall { get; set; }
    }
}
