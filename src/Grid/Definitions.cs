using System.Collections.Generic;

namespace Grid
{
    /// <summary>
    /// An object type of the dictionary, shared by both object-model generations.
    /// </summary>
    public interface IObjectDefinition
    {
        int ID { get; }
        string Name { get; }
        string PrintName { get; }
        ObjectType Type { get; }
        IObjectSubtypeDefinition SubType { get; }
        OPCBase.IObjectDefinition OPCObject { get; }
        OPCBase.IObjectDefinition OPCParentObject { get; }
        int? OPCNumber { get; }
        IEnumerable<IPropertyDefinition> Properties { get; }
        IEnumerable<IPropertyDefinition> PropertiesStatic { get; }
        IEnumerable<ITag> Tags { get; }
        /// <summary>The children this type may hold, one relation each.</summary>
        IEnumerable<IObjectRelation> Relations { get; }
    }

    public interface IObjectSubtypeDefinition
    {
        ObjectSubtype ID { get; }
        /// <summary>Digits the number takes in a name; 0 leaves the number out.</summary>
        int OPCMinNumberWidth { get; }
        /// <summary>Name pattern with $(PrintName) and $(Num).</summary>
        string NameMask { get; }
    }

    public interface ITag
    {
        TagID ID { get; }
    }

    /// <summary>
    /// A child type an object type allows, with the numbering rules of such children.
    /// </summary>
    public interface IObjectRelation
    {
        IObjectDefinition Object { get; }
        Relation Type { get; }
        int MinNumber { get; }
        int MaxNumber { get; }
        /// <summary>-1 and 0 are none; 20000 and 30000 are the dictionary's groups.</summary>
        int GroupID { get; }
        bool NoNumberInName { get; }
        int LimitCount { get; }
        int RequiredCount { get; }
        /// <summary>First number not to give; -1 is none.</summary>
        int MinSkipNumber { get; }
        /// <summary>Last number not to give; -1 is none.</summary>
        int MaxSkipNumber { get; }
        bool ForOPC { get; }
    }

    /// <summary>
    /// A property type of the dictionary.
    /// </summary>
    public interface IPropertyDefinition
    {
        int ID { get; }
        int BaseID { get; }
        PropertyType Type { get; }
        string Name { get; }
        string Description { get; }
        /// <summary>The .NET type of the value.</summary>
        System.Type TypeOfValue { get; }
        PropertyValueType ValueType { get; }
        PropertyValueCategory ValueCategory { get; }
        object DefaultValue { get; }
        OPCBase.IMeasureUnit Unit { get; }
        OPCBase.IEnumDefinition ValueEnum { get; }
        string ConstraintSet { get; }
        OPCBase.AccessRight AccessRight { get; }
        IEnumerable<OPCBase.IValueRange> Ranges { get; }
        /// <summary>Id of the OPC property definition; -1 when the property is not in OPC.</summary>
        int OPCPropertyID { get; }
        IEnumerable<IProtocolSpecification> ProtocolSpecifications { get; }
        /// <summary>The specification of the property in a protocol ("DLMS", "DLMS_META"…).</summary>
        string ProtocolSpecification(string protocol);
        bool LinkedWithEnum();
        bool IsNumberic();
        string RegularExpression();
        int MinLength();
        int MaxLength();
        bool CheckTag(TagID tag);
    }

    public interface IProtocolSpecification
    {
        string Protocol { get; }
    }

    /// <summary>
    /// The dictionary of object and property types.
    /// </summary>
    public interface IDictionary
    {
        IEnumerable<IObjectDefinition> Objects { get; }
        IEnumerable<IPropertyDefinition> Properties { get; }
        /// <summary>The OPC-side dictionary, which an OPC address space loads.</summary>
        OPCBase.IDictionary PluginsDictionary { get; }
        void Load();
        IObjectDefinition GetObjectByID(int id);
        IObjectRelation RelationBetweenObjects(IObjectDefinition parent, IObjectDefinition child);
    }
}
