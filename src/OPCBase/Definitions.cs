/*
 * Plain data carriers for the plug-ins dictionary: enumeration values and definitions, numeric
 * ranges, per-protocol specifications, object types and the dictionary itself. EnumValue,
 * ValueRange and ProtocolSpecification take every value in the constructor and expose it
 * read-only. ObjectDefinition and PluginsDictionary have settable properties and lists that start
 * empty for a loader to fill.
 */
using System.Collections.Generic;
using System.Linq;

namespace OPCBase
{
    public class EnumValue : IEnumValue
    {
        /// <summary>
        /// OPCSyncWrapper turns a number arriving from OPC into Value by matching it against
        /// OPCValue.
        /// </summary>
        public EnumValue(int id, int opcValue, string value, string text, string description)
        {
            ID = id;
            OPCValue = opcValue;
            Value = value;
            Text = text;
            Description = description;
        }

        public int ID { get; }
        public int OPCValue { get; }
        public string Value { get; }
        public string Text { get; }
        public string Description { get; }
    }

    public class EnumDefinition : IEnumDefinition
    {
        /// <summary>
        /// The passed list is stored as is, not copied, so later changes the caller makes to it
        /// show through Values.
        /// </summary>
        public EnumDefinition(int id, string name, List<IEnumValue> values)
        {
            ID = id;
            Name = name;
            Values = values;
        }

        public int ID { get; }
        public string Name { get; }
        public IList<IEnumValue> Values { get; }
    }

    public class ValueRange : IValueRange
    {
        public ValueRange(double min, double max, double step)
        {
            Min = min;
            Max = max;
            Step = step;
        }

        public double Min { get; }
        public double Max { get; }
        public double Step { get; }
    }

    /// <summary>
    /// What a property means to one protocol, e.g. its DLMS code under "DLMS".
    /// </summary>
    public class ProtocolSpecification : Grid.IProtocolSpecification
    {
        public ProtocolSpecification(string protocol, string specification)
        {
            Protocol = protocol;
            Specification = specification;
        }

        public string Protocol { get; }
        public string Specification { get; }
    }

    /// <summary>
    /// An object type of the plug-ins dictionary, filled by the loader of the dictionary.
    /// </summary>
    public class ObjectDefinition : IObjectDefinition
    {
        public int ID { get; set; }
        public ObjectType Type { get; set; }
        public int UserID { get; set; }
        public string Name { get; set; }
        public string PrintName { get; set; }
        public int MinNum { get; set; }
        public int MaxNum { get; set; }
        /// <summary>
        /// These lists have no setter; they are created empty with each instance and are filled by
        /// adding items.
        /// </summary>
        public List<IObjectDefinition> Parents { get; } = new List<IObjectDefinition>();
        public List<IPropertyDefinition> Properties { get; } = new List<IPropertyDefinition>();

        /// <summary>
        /// The explicit interface members return the same lists, so interface callers also see
        /// items added later.
        /// </summary>
        IEnumerable<IObjectDefinition> IObjectDefinition.Parents => Parents;
        IEnumerable<IPropertyDefinition> IObjectDefinition.Properties => Properties;
    }

    /// <summary>
    /// The plug-ins dictionary as the dictionary of the model hands it over: the object types, the
    /// root among them, and the property definitions.
    /// </summary>
    public class PluginsDictionary : IDictionary
    {
        public IObjectDefinition Root { get; set; }
        public List<IObjectDefinition> Objects { get; } = new List<IObjectDefinition>();
        public List<IPropertyDefinition> Properties { get; } = new List<IPropertyDefinition>();

        /// <summary>
        /// Searches linearly and returns the first definition with this id, or null when none
        /// matches; a later duplicate id is never returned.
        /// </summary>
        public IPropertyDefinition GetPropertyByID(int id)
        {
            return Properties.FirstOrDefault(p => p.ID == id);
        }
    }
}
