/*
 * Declares the contracts that the plug-ins address space and its dictionary are built on: object
 * and property definitions, the objects and properties made from them, and the arguments of their
 * events. An IAddressSpace is loaded with an IDictionary, and the dictionary's Root definition
 * gives the root object. Objects are then added under owners, each with properties made from
 * definitions. IProperty.Set carries a new value, timestamp and quality, with a notify flag that
 * defaults to true. Quality travels as a short and is wrapped in PropertyQuality, which holds the
 * Grid.Quality code.
 */
using System;
using System.Collections.Generic;

namespace OPCBase
{
    /// <summary>
    /// Kinds of object in the plug-ins address space.
    /// </summary>
    public enum ObjectType
    {
        otNode,
        otSystem,
        Template,
        Regime,
        Module,
        Line
    }

    /// <summary>
    /// Rights a client has on a property; Read | Write is ReadWrite.
    /// </summary>
    [Flags]
    public enum AccessRight
    {
        /// <summary>
        /// The values are distinct bits, so rights combine with |; a test such as (right &amp;
        /// Write) != 0 is true for both Write and ReadWrite.
        /// </summary>
        Read = 1,
        Write = 2,
        ReadWrite = Read | Write
    }

    /// <summary>
    /// A property's quality: the Grid code and its OPC value.
    /// </summary>
    public struct PropertyQuality
    {
        public PropertyQuality(Grid.Quality type)
        {
            Type = type;
        }

        public Grid.Quality Type { get; }

        /// <summary>
        /// The OPC value is the Grid.Quality member's number cast to short; SpaceProperty goes the
        /// other way and casts a short back to Grid.Quality.
        /// </summary>
        public short Value => (short)Type;
    }

    /// <summary>
    /// One entry of an enumeration: Value is its code as text, OPCValue the number the plug-ins use.
    /// </summary>
    public interface IEnumValue
    {
        string Value { get; }
        int OPCValue { get; }
        string Text { get; }
        string Description { get; }
    }

    public interface IEnumDefinition
    {
        int ID { get; }
        string Name { get; }
        IList<IEnumValue> Values { get; }
    }

    public interface IValueRange
    {
        double Min { get; }
        double Max { get; }
        double Step { get; }
    }

    public interface IMeasureUnit
    {
        int ID { get; }
        string Name { get; }
    }

    public interface IPropertyDefinition
    {
        int ID { get; }
        string Name { get; }
        object DefaultValue { get; }
    }

    public interface IObjectDefinition
    {
        int ID { get; }
        /// <summary>
        /// The in-memory space's GetFreeObjectNumber groups siblings by Type, and for types other
        /// than Module and Line also by UserID.
        /// </summary>
        ObjectType Type { get; }
        int UserID { get; }
        string Name { get; }
        string PrintName { get; }
        /// <summary>
        /// MinNum and MaxNum are the range, both ends included, that GetFreeObjectNumber scans for
        /// a number that no sibling of the same kind holds.
        /// </summary>
        int MinNum { get; }
        int MaxNum { get; }
        IEnumerable<IObjectDefinition> Parents { get; }
        IEnumerable<IPropertyDefinition> Properties { get; }
    }

    /// <summary>
    /// The plug-ins dictionary: the root object's definition and the property definitions.
    /// </summary>
    public interface IDictionary
    {
        IObjectDefinition Root { get; }
        IPropertyDefinition GetPropertyByID(int id);
    }

    public interface IObject
    {
        int ID { get; }
        string Name { get; set; }
        /// <summary>
        /// In the in-memory space, an object directly under the root gives only its Name, and
        /// deeper objects prefix their parents' names.
        /// </summary>
        string FullName { get; }
        int Number { get; }
        IObjectDefinition Definition { get; }
        IObject Parent { get; }
        IList<IObject> Children { get; }
        IList<IProperty> Properties { get; }
        IProperty PropertyByID(int definitionId);
        object SandboxObject { get; set; }
        object Tag { get; set; }
    }

    public interface IProperty
    {
        IPropertyDefinition Definition { get; }
        IObject Owner { get; }
        object Value { get; set; }
        DateTime Timestamp { get; }
        PropertyQuality Quality { get; }
        object Tag { get; set; }
        event EventHandler<PropertyChangedArg> Changed;
        /// <summary>
        /// The quality is a raw short that implementations turn into PropertyQuality by casting it
        /// to Grid.Quality; notify decides whether Changed is raised.
        /// </summary>
        void Set(object sender, object value, DateTime timestamp, short quality, bool save, bool notify = true);
    }

    public interface IAddressSpace
    {
        IObject Root { get; }
        IDictionary Dictionary { get; }
        IEnumerable<IProperty> Properties { get; }
        IObject ObjectByID(int id);
        /// <summary>
        /// One overload takes explicit property values, the other fills in the definition's default
        /// values when withProperties is true.
        /// </summary>
        IObject AddObject(IObject owner, IObjectDefinition definition, string name, int number, IEnumerable<ObjectPropertyArg> properties);
        IObject AddObject(IObject owner, IObjectDefinition definition, string name, string description, bool withProperties, int number);
        IProperty AddProperty(IObject owner, IPropertyDefinition definition, object value);
        /// <summary>
        /// In the in-memory space this returns -1 when every number in the definition's range is
        /// already taken.
        /// </summary>
        int GetFreeObjectNumber(IObject owner, IObjectDefinition definition);
        void Load(IDictionary pluginsDictionary);
        /// <summary>
        /// The in-memory space raises this after the new object and its properties are in place,
        /// once its lock has been released.
        /// </summary>
        event EventHandler<ObjectCreatedArgs> ObjectCreated;
    }

    public class PropertyChangedArg : EventArgs
    {
        /// <summary>
        /// Carries the value, timestamp and quality as they were passed to Set, so handlers need
        /// not read them back from the property.
        /// </summary>
        public PropertyChangedArg(IProperty property, object newValue, DateTime newTimestamp, short newQuality)
        {
            Property = property;
            NewValue = newValue;
            NewTimestamp = newTimestamp;
            NewQuality = newQuality;
        }

        public IProperty Property { get; }
        public object NewValue { get; }
        public DateTime NewTimestamp { get; }
        public short NewQuality { get; }
    }

    public class ObjectCreatedArgs : EventArgs
    {
        public ObjectCreatedArgs(IObject obj)
        {
            Object = obj;
        }

        public IObject Object { get; }
    }

    /// <summary>
    /// A property value handed with a new object.
    /// </summary>
    public class ObjectPropertyArg
    {
        public IPropertyDefinition PropertyDefinition { get; set; }
        public IProperty Property { get; set; }
        public object Value { get; set; }
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// The in-memory space casts this to short when it builds the property, and the property
        /// casts it back to Grid.Quality.
        /// </summary>
        public Grid.Quality Quality { get; set; }
    }
}
