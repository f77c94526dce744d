using System;
using System.Collections.Generic;

namespace Grid
{
    /// <summary>
    /// The address space of the newer generation: the tree of objects of one dictionary, their
    /// links, and the events of their changes. AddressSpace implements it together with
    /// IAddressSpaceInternals, IAddressSpaceCommon and IAddressSpaceEventsOld.
    /// </summary>
    public interface IAddressSpace
    {
        IDictionary Dictionary { get; }
        IEnumerable<IObjectBase> Roots { get; }
        IObjectBase ObjectById(int id);
        /// <summary>The root of that type; with create, made when missing.</summary>
        IObjectBase Root(ObjectConsts typeId, bool create = false);
        /// <summary>Adds an object of the type under parent; a null parent makes a root.</summary>
        IObjectBase AddObject(IObjectBase parent, IObjectDefinition definition);
        IObjectBase AddObject(IObjectBase parent, int definitionId);
        /// <summary>Adds under parent a copy of source.</summary>
        IObjectBase AddObjectClone(IObjectBase parent, IObjectBase source);
        void RemoveObject(IObjectBase obj);
        void AddLink(IObjectBase from, IObjectBase to, Relation relation);
        event EventHandler<ObjectBaseCreatedEventArg> ObjectCreated;
        event EventHandler<ObjectBaseRemovedEventArg> ObjectRemoved;
        event EventHandler<LinkBaseCreatedEventArg> LinkCreated;
        event EventHandler<LinkBaseRemovedEventArg> LinkRemoved;
        event EventHandler<PropertyBaseChangedEventArg> PropertyChanged;
    }

    /// <summary>
    /// What an address space hands its objects: the batch insert and the objects loaded so far.
    /// </summary>
    public interface IAddressSpaceInternals
    {
        IEnumerable<IObjectBase> LoadedObjects { get; }
        void BeginInsertObjects();
        void EndInsertObjects();
    }

    /// <summary>
    /// Makes an object of a definition for an address space.
    /// </summary>
    public interface IObjectFactory
    {
        IObjectBase CreateInstance(IAddressSpace addressSpace, IObjectDefinition definition, Source source);
    }

    /// <summary>
    /// Makes a property of a definition.
    /// </summary>
    public interface IPropertyFactory
    {
        IPropertyBase CreateInstance(IPropertyDefinition definition, Source source);
    }

    /// <summary>
    /// The address space as the older generation and TalriVex work on it.
    /// </summary>
    public interface IAddressSpaceCommon
    {
        IDictionary Dictionary { get; }
        /// <param name="fromLogic">true for the nodes the logic adds; the PLC's inner nodes pass
        /// false so that they can be deleted.</param>
        IObject AddObject(IObject parent, IObjectDefinition definition, int number, bool fromLogic = true, TLTypeInsert typeInsert = TLTypeInsert.PushBack);
        void RemoveObject(IObject obj);
        /// <summary>A property of the definition that belongs to no object yet.</summary>
        IProperty NewProperty(IPropertyDefinition definition, object value, object tag = null);
        /// <param name="forOpc">Whether the OPC address space follows the link.</param>
        void AddLink(IObject from, IObject to, Relation relation, bool forOpc = true);
        void RemoveLink(ILink link);
    }

    /// <summary>
    /// The events of the older generation, which TalriVex subscribes to.
    /// </summary>
    public interface IAddressSpaceEventsOld
    {
        event EventHandler<ObjectArg> BeforeObjectDelete;
        event EventHandler<ObjectArg> ObjectRemoved;
        event EventHandler<LinkCreatedArg> LinkCreated;
        event EventHandler<PropertyCreatedArg> PropertyCreated;
        event EventHandler<PropertyCreatedArg> PropertyRemoved;
        /// <summary>A batch of changes begins.</summary>
        event EventHandler ChangesBegin;
        event EventHandler ChangesCompleted;
        event EventHandler LoadingBegin;
        event EventHandler LoadingCompleted;
    }

    /// <summary>
    /// Reading an older-generation address space.
    /// </summary>
    public interface IAddressSpace2
    {
        IDictionary Dictionary { get; }
        IObject Root { get; }
        IObject ObjectById(int id);
    }

    /// <summary>
    /// Writing objects, properties and links with the ids they already have elsewhere.
    /// </summary>
    public interface IAddressSpaceReaderWriterPoint
    {
        IObject AddObject(IObject parent, int id, string name, int definitionId, int number);
        void AddProperty(IObject owner, int propertyId, int definitionId, object value, DateTime timestamp);
        void AddLink(IObject from, IObject to, Relation relation);
    }

    /// <summary>
    /// The rule engine an address space runs its changes through (TalriVex).
    /// </summary>
    public interface ITalriVex
    {
        /// <summary>Attaches the engine to the space; policy null is the default policy.</summary>
        void Init(IAddressSpaceCommon addressSpace, ITLCommonPolicy policy = null);
        /// <summary>
        /// Numbers and names a new object of def under owner (null for a root). It may create the
        /// physical device elsewhere and turn def into the agent definition to insert here.
        /// </summary>
        /// <returns>The number; -1 for none, -2 when no more may be made, -3 when no rule allows it.</returns>
        int InsertNewNode(IObject owner, ref IObjectDefinition def, int number, TLTypeInsert typeInsert, out string name, out string error, out Relation relType);
    }

    /// <summary>
    /// What a product decides in the rule engine: names, number formats and additions to skip.
    /// </summary>
    public interface ITLCommonPolicy
    {
        string NameObject(IObjectDefinition definition, int number);
        string FormatNumber(IObjectDefinition child, int number);
        bool IgnoreAdding(IObject parent, IObjectDefinition child, Relation relation);
    }

    public interface IError
    {
        event EventHandler<ErrorArgs> Error;
    }
}
