using System;
using System.Collections.Generic;
using Thread.Utils;

namespace Grid
{
    /// <summary>
    /// An object of the address space in the older generation that TalriVex works on. It does not
    /// derive from IObjectBase: Grid.Object implements both.
    /// </summary>
    public interface IObject
    {
        int Id { get; set; }
        int Handle { get; }
        string Name { get; set; }
        string Description { get; set; }
        IObjectDefinition Definition { get; }
        IObject Parent { get; }
        IEnumerable<IObject> Owners { get; }
        IEnumerable<IObject> Children { get; }
        IEnumerable<ILink> Links { get; }
        IEnumerable<ILink> IncomingLinks { get; }
        IEnumerable<IProperty> Properties { get; }
        int? OPCID { get; set; }
        string OPCTag { get; set; }
        ISynchronizable Sync { get; }
        IProperty PropertyByType(PropertyType type);
        object GetPropertyValue(PropertyType type, object defaultValue);
        T GetPropertyValue<T>(PropertyType type, T defaultValue);
        SetValueResult SetPropertyValue(PropertyType type, object value);
        ILink AddChild(IObject child, Relation relation);
        void AddChildren(IEnumerable<IObject> children);
        IProperty AddProperty(IProperty property);
        void AddOwner(IObject owner);
        void RemoveChild(IObject child);
        void RemoveOwner(IObject owner);
        event EventHandler<BeforeDeleteArg> BeforeDelete;
        event EventHandler<ObjectNameChangedArg> NameChanged;
        event EventHandler<ObjectDescriptionChangedArg> DescriptionChanged;
        event EventHandler<ObjectChangedArg> Changed;
        event EventHandler<ObjectIDChangedArg> IDChanged;
    }

    /// <summary>
    /// A property in the older generation. Grid.Property implements it together with IPropertyBase.
    /// </summary>
    public interface IProperty
    {
        int Id { get; }
        IPropertyDefinition Definition { get; }
        IObject Owner { get; }
        object Value { get; set; }
        DateTime Timestamp { get; }
        /// <summary>The enumeration the value is read against, when it differs from the definition's.</summary>
        OPCBase.IEnumDefinition ValueEnum { get; set; }
        /// <summary>The text of the value's member in ValueEnum; the value itself when none matches.</summary>
        string ValueDescription { get; }
        event EventHandler<PropertyValueChangedArg> ValueChanged;
    }

    /// <summary>
    /// A link in the older generation. The link class implements it together with ILinkBase.
    /// </summary>
    public interface ILink
    {
        IObject From { get; }
        IObject To { get; }
        Relation Relation { get; set; }
        /// <summary>Whether the OPC address space follows the link.</summary>
        bool ForOPC { get; }
        bool IsDeleted();
    }
}
