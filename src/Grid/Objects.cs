using System;
using System.Collections.Generic;

namespace Grid
{
    /// <summary>
    /// An object of the address space (the newer generation). Grid.Object implements it together
    /// with the older IObject.
    /// </summary>
    public interface IObjectBase
    {
        int Id { get; }
        int Handle { get; }
        string Name { get; set; }
        IObjectDefinition Definition { get; }
        IEnumerable<IPropertyBase> Properties { get; }
        /// <summary>The property of the type, or null when the object has none.</summary>
        IPropertyBase this[PropertyType type] { get; }
        /// <summary>Links going out of the object.</summary>
        IEnumerable<ILinkBase> Links { get; }
        /// <summary>Links coming into the object.</summary>
        IEnumerable<ILinkBase> IncomingLinks { get; }
        /// <summary>The object's copy in the OPC address space.</summary>
        OPCBase.IObject OpcObject { get; set; }
    }

    /// <summary>
    /// A property of an object: a value with its timestamp and quality. Grid.Property implements
    /// it together with the older IProperty.
    /// </summary>
    public interface IPropertyBase
    {
        int Id { get; }
        IPropertyDefinition Definition { get; }
        IObjectBase Owner { get; }
        object Value { get; set; }
        DateTime Timestamp { get; set; }
        Quality Quality { get; set; }
        /// <summary>The property's copy in the OPC address space.</summary>
        OPCBase.IProperty OpcProperty { get; set; }
        event EventHandler<PropertyBaseChangedEventArg> Changed;
        void Set(object value);
        void Set(object value, DateTime timestamp, Quality quality);
        void Set(object sender, object value, DateTime timestamp, Quality quality);
        /// <summary>The value as T, or defaultValue when it holds none.</summary>
        T Get<T>(T defaultValue);
        object GetValueAsObject();
        bool ValueEquals(IPropertyBase other);
        bool IsGood();
        bool IsAlmostGood();
        string EncodedValue();
        void SetFromEncodedValue(string value, DateTime timestamp, Quality quality);
        string ProtocolSpecification(string protocol);
        bool CheckTag(TagID tag);
    }

    /// <summary>
    /// A link between two objects. The link class implements it together with the older ILink.
    /// </summary>
    public interface ILinkBase
    {
        IObjectBase From { get; }
        IObjectBase To { get; }
        Relation Relation { get; }
    }
}
