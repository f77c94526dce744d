/*
 * Loads object and property types from one XML file and serves them through IDictionary. Load
 * reads the file named by FilePath and builds the OPC object types from OpcObject elements, then
 * the property types, then the object types in two passes. The second pass adds the relations, so
 * a relation may name an object defined later. Load also fills a fresh PluginsDictionary with the
 * OPC types and the properties that have an OPC id. Everything is built in locals and swapped into
 * the fields only at the end, so a load that throws leaves the earlier content in place; before
 * the first Load, GetObjectByID gives null.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using OPCBase;

namespace Grid
{
    /// <summary>
    /// The dictionary of object and property types, read from an XML file (data/Dictionary.xml).
    /// ConnectionString is "Data Source=path"; left empty, the file shipped beside the assembly is
    /// read.
    /// </summary>
    public class Dictionary : IDictionary
    {
        /// <summary>The name of the shipped file, beside the assembly.</summary>
        public const string DefaultFileName = "Dictionary.xml";

        /// <summary>No protocol specifications, for a property definition that has none.</summary>
        public static readonly IEnumerable<ProtocolSpecification> EmptyProtoSpecs = new ProtocolSpecification[0];

        /// <summary>
        /// Replaced whole by Load rather than edited in place.
        /// </summary>
        private Dictionary<int, ObjectDefinition> _objects = new Dictionary<int, ObjectDefinition>();
        private List<PropertyDefinition> _properties = new List<PropertyDefinition>();

        public string ConnectionString { get; set; }

        public IEnumerable<IObjectDefinition> Objects => _objects.Values;

        public IEnumerable<Grid.IPropertyDefinition> Properties => _properties;

        public OPCBase.IDictionary PluginsDictionary { get; private set; } = new PluginsDictionary();

        /// <summary>
        /// The definition of the id, or null when the dictionary has none.
        /// </summary>
        public IObjectDefinition GetObjectByID(int id)
        {
            return _objects.TryGetValue(id, out var definition) ? definition : null;
        }

        /// <summary>
        /// The relation by which the parent type holds the child type, or null.
        /// </summary>
        public IObjectRelation RelationBetweenObjects(IObjectDefinition parent, IObjectDefinition child)
        {
            // Matched by ID only; when the parent allows the child type under several relations,
            // the first in file order wins.
            return parent.Relations.FirstOrDefault(r => r.Object.ID == child.ID);
        }

        public void Load()
        {
            XDocument document;
            // A missing file or malformed XML throws here, before any field changes.
            using (var stream = File.OpenRead(FilePath()))
                document = XDocument.Load(stream);
            var plugins = new PluginsDictionary();
            var opcObjects = new Dictionary<int, OPCBase.ObjectDefinition>();
            foreach (var e in document.Root.Elements("OpcObject"))
            {
                // PrintName falls back to name, and userId, minNum and maxNum default to 0, while
                // id and type are required.
                var definition = new OPCBase.ObjectDefinition
                {
                    ID = Int(e, "id"),
                    Type = Enum<OPCBase.ObjectType>(e, "type"),
                    UserID = Int(e, "userId", 0),
                    Name = (string)e.Attribute("name"),
                    PrintName = (string)e.Attribute("printName") ?? (string)e.Attribute("name"),
                    MinNum = Int(e, "minNum", 0),
                    MaxNum = Int(e, "maxNum", 0)
                };
                // Parents are looked up among the OpcObject elements already read, so a parent
                // must come before its children; a later or unknown id throws
                // KeyNotFoundException.
                definition.Parents.AddRange(Ids(e, "parents").Select(id => opcObjects[id]));
                // A repeated id throws ArgumentException from Add.
                opcObjects.Add(definition.ID, definition);
                plugins.Objects.Add(definition);
                // With several root elements, the last one read becomes Root.
                if ((bool?)e.Attribute("root") == true)
                    plugins.Root = definition;
            }

            // ToList runs the lazy reader once; ToDictionary then throws on a repeated property
            // id.
            var properties = ReadProperties(document.Root.Elements("Property")).ToList();
            var propertiesById = properties.ToDictionary(p => p.ID);
            // Only properties with an OPC id go to the plugins side; an absent opcId reads as -1
            // and keeps a property out.
            plugins.Properties.AddRange(properties.Where(p => p.OPCPropertyID != -1));

            var objects = new Dictionary<int, ObjectDefinition>();
            // Kept as a list because it is walked twice.
            var elements = document.Root.Elements("Object").ToList();
            foreach (var e in elements)
            {
                var definition = new ObjectDefinition
                {
                    ID = Int(e, "id"),
                    Name = (string)e.Attribute("name"),
                    PrintName = (string)e.Attribute("printName") ?? (string)e.Attribute("name"),
                    Type = Enum<ObjectType>(e, "type"),
                    OPCObject = OpcObject(opcObjects, e, "opc"),
                    OPCParentObject = OpcObject(opcObjects, e, "opcParent"),
                    OPCNumber = (int?)e.Attribute("opcNumber")
                };
                // Subtype defaults to Undefined and numberWidth to 0, which per
                // IObjectSubtypeDefinition leaves the number out of names.
                definition.SubType = new ObjectSubtypeDefinition((int)Enum<ObjectSubtype>(e, "subtype", ObjectSubtype.Undefined),
                    definition.Name, definition.PrintName, Int(e, "numberWidth", 0));
                // Property ids must be among the Property elements; an unknown id throws
                // KeyNotFoundException.
                definition.Properties.AddRange(Ids(e, "properties").Select(id => propertiesById[id]));
                definition.Tags.AddRange(Names<TagID>(e, "tags").Select(t => new Tag(t)));
                objects.Add(definition.ID, definition);
            }
            // Relations are added only after every object exists, so a relation can point forward
            // or at its own type.
            foreach (var e in elements)
                objects[Int(e, "id")].Relations.AddRange(e.Elements("Relation").Select(r => Relation(objects, r)));

            // The fields change only here, after everything has parsed.
            _objects = objects;
            _properties = properties;
            PluginsDictionary = plugins;
        }

        private string FilePath()
        {
            // CodeBase is where the assembly was loaded from, also when it runs from a shadow copy.
            if (string.IsNullOrEmpty(ConnectionString))
                return Path.Combine(Path.GetDirectoryName(new Uri(typeof(Dictionary).Assembly.CodeBase).LocalPath), DefaultFileName);
            // The builder matches keys without regard to case, so "data source=dict.xml" gives
            // dict.xml; a string without that key throws ArgumentException.
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            return (string)builder["Data Source"];
        }

        private static IEnumerable<PropertyDefinition> ReadProperties(IEnumerable<XElement> elements)
        {
            foreach (var e in elements)
            {
                // valueType picks the .NET type, which also drives the conversion of the default
                // below.
                var valueType = Enum<PropertyValueType>(e, "valueType");
                var typeOfValue = Utils.GetValueType(valueType);
                var value = (string)e.Attribute("default");
                // baseId defaults to the property's own id, and an absent default stays null; a
                // present one is converted with the invariant culture, so default="1.5" on a
                // floating type gives 1.5 on any machine.
                var definition = new PropertyDefinition(Int(e, "id"), Int(e, "baseId", Int(e, "id")), (string)e.Attribute("name"),
                    (string)e.Attribute("description"), Enum<PropertyType>(e, "type"), typeOfValue, valueType,
                    value == null ? null : Convert.ChangeType(value, typeOfValue, CultureInfo.InvariantCulture),
                    Enum<PropertyValueCategory>(e, "category", PropertyValueCategory.undefined), null, null, (string)e.Attribute("constraints"),
                    Enum<AccessRight>(e, "access", AccessRight.ReadWrite), Int(e, "opcId", -1),
                    e.Elements("Spec").Select(s => new ProtocolSpecification((string)s.Attribute("protocol"), s.Value)).ToList(), 0);
                // Tags are added after construction; definitions are yielded lazily, so parse
                // errors surface only when the sequence is enumerated.
                foreach (var tag in Names<TagID>(e, "tags"))
                    definition.Tags.Add(tag);
                yield return definition;
            }
        }

        private static ObjectRelation Relation(Dictionary<int, ObjectDefinition> objects, XElement e)
        {
            // The defaults are Contains, a number range of 1 to 1, group 0, no required count, no
            // skipped numbers (-1) and shown in OPC. LimitCount falls back to max, so max="8" with
            // no limit gives 8. The object id must be that of an Object element.
            return new ObjectRelation
            {
                Object = objects[Int(e, "object")],
                Type = Enum<Relation>(e, "type", Grid.Relation.Contains),
                MinNumber = Int(e, "min", 1),
                MaxNumber = Int(e, "max", 1),
                GroupID = Int(e, "group", 0),
                NoNumberInName = (bool?)e.Attribute("noNumberInName") ?? false,
                LimitCount = Int(e, "limit", Int(e, "max", 1)),
                RequiredCount = Int(e, "required", 0),
                MinSkipNumber = Int(e, "minSkip", -1),
                MaxSkipNumber = Int(e, "maxSkip", -1),
                ForOPC = (bool?)e.Attribute("forOpc") ?? true
            };
        }

        private static OPCBase.IObjectDefinition OpcObject(Dictionary<int, OPCBase.ObjectDefinition> opcObjects, XElement e, string name)
        {
            // No attribute means no OPC object; an id not among the OpcObject elements throws
            // KeyNotFoundException.
            var id = (int?)e.Attribute(name);
            return id == null ? null : opcObjects[id.Value];
        }

        private static int Int(XElement e, string name, int? defaultValue = null)
        {
            // The int? cast gives null for a missing attribute and throws FormatException for text
            // that is not an integer. So min="3" gives 3, an absent min with default 1 gives 1,
            // and an absent id with no default throws.
            var value = (int?)e.Attribute(name) ?? defaultValue;
            if (value == null)
                throw new FormatException("Dictionary: " + e.Name + " has no attribute " + name);
            return value.Value;
        }

        private static T Enum<T>(XElement e, string name, T? defaultValue = null) where T : struct
        {
            // Enum.Parse here is case-sensitive and also accepts a number; an unknown name throws
            // ArgumentException.
            var value = (string)e.Attribute(name);
            if (value != null)
                return (T)System.Enum.Parse(typeof(T), value);
            if (defaultValue == null)
                throw new FormatException("Dictionary: " + e.Name + " has no attribute " + name);
            return defaultValue.Value;
        }

        private static IEnumerable<string> Words(XElement e, string name)
        {
            // Splits on spaces and drops empties, so " 3  7 " gives 3 and 7, and an absent
            // attribute gives nothing.
            return ((string)e.Attribute(name) ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static IEnumerable<int> Ids(XElement e, string name)
        {
            // The invariant culture keeps parsing the same on every machine; a word that is not a
            // number throws FormatException.
            return Words(e, name).Select(w => int.Parse(w, CultureInfo.InvariantCulture));
        }

        private static IEnumerable<T> Names<T>(XElement e, string name)
        {
            // Each word must name a member of T, with the same rules as in Enum above.
            return Words(e, name).Select(w => (T)System.Enum.Parse(typeof(T), w));
        }
    }

    /// <summary>
    /// An object type of the dictionary.
    /// </summary>
    public class ObjectDefinition : IObjectDefinition
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string PrintName { get; set; }
        public ObjectType Type { get; set; }
        public IObjectSubtypeDefinition SubType { get; set; }
        public OPCBase.IObjectDefinition OPCObject { get; set; }
        public OPCBase.IObjectDefinition OPCParentObject { get; set; }
        public int? OPCNumber { get; set; }
        /// <summary>
        /// Mutable lists filled by Load; the interface sees them only as IEnumerable, through the
        /// explicit members below.
        /// </summary>
        public List<Grid.IPropertyDefinition> Properties { get; } = new List<Grid.IPropertyDefinition>();
        public List<Grid.IPropertyDefinition> PropertiesStatic { get; } = new List<Grid.IPropertyDefinition>();
        public List<ITag> Tags { get; } = new List<ITag>();
        public List<IObjectRelation> Relations { get; } = new List<IObjectRelation>();

        IEnumerable<Grid.IPropertyDefinition> IObjectDefinition.Properties => Properties;
        IEnumerable<Grid.IPropertyDefinition> IObjectDefinition.PropertiesStatic => PropertiesStatic;
        IEnumerable<ITag> IObjectDefinition.Tags => Tags;
        IEnumerable<IObjectRelation> IObjectDefinition.Relations => Relations;

        public override string ToString()
        {
            // ID 12 with Name Meter gives "[12] Meter".
            return "[" + ID + "] " + Name;
        }
    }

    /// <summary>
    /// A child type an object type allows, with the numbering rules of such children.
    /// </summary>
    public class ObjectRelation : IObjectRelation
    {
        public IObjectDefinition Object { get; set; }
        public Relation Type { get; set; }
        public int MinNumber { get; set; }
        public int MaxNumber { get; set; }
        public int GroupID { get; set; }
        public bool NoNumberInName { get; set; }
        public int LimitCount { get; set; }
        public int RequiredCount { get; set; }
        public int MinSkipNumber { get; set; }
        public int MaxSkipNumber { get; set; }
        public bool ForOPC { get; set; }
    }

    /// <summary>
    /// The subtype of an object type, with the width of the number in the names of its objects.
    /// </summary>
    public class ObjectSubtypeDefinition : IObjectSubtypeDefinition
    {
        public ObjectSubtypeDefinition(int id, string name, string printName, int opcMinNumberWidth)
        {
            // The int from Load is cast back to the enum, so the Undefined default comes through
            // unchanged.
            ID = (ObjectSubtype)id;
            Name = name;
            PrintName = printName;
            OPCMinNumberWidth = opcMinNumberWidth;
        }

        public ObjectSubtype ID { get; }
        public string Name { get; }
        public string PrintName { get; }
        public int OPCMinNumberWidth { get; }
        /// <summary>
        /// The same pattern for every subtype; only the width differs between them.
        /// </summary>
        public string NameMask { get; } = "$(PrintName) $(Num)";
    }

    public class Tag : ITag
    {
        public Tag(TagID id)
        {
            ID = id;
        }

        public TagID ID { get; }
    }
}
