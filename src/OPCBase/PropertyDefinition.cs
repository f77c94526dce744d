using System;
using System.Collections.Generic;
using Grid;

namespace OPCBase
{
    /// <summary>
    /// A property type of the dictionary. An OPCPropertyID of -1 means the property is not in OPC.
    /// </summary>
    public class PropertyDefinition : IPropertyDefinition
    {
        private readonly List<IValueRange> _ranges = new List<IValueRange>();

        public PropertyDefinition(int id, int baseId, string name, string description, PropertyType type,
            Type typeOfValue, PropertyValueType valueType, object defaultValue, PropertyValueCategory valueCategory,
            IMeasureUnit unit, IEnumDefinition valueEnum, string constraintSet, AccessRight accessRight)
            : this(id, baseId, name, description, type, typeOfValue, valueType, defaultValue, valueCategory,
                unit, valueEnum, constraintSet, accessRight, -1, new ProtocolSpecification[0], 0)
        {
        }

        /// <param name="sortGroup">the dictionary's sort group of the property; nothing reads it</param>
        public PropertyDefinition(int id, int baseId, string name, string description, PropertyType type,
            Type typeOfValue, PropertyValueType valueType, object defaultValue, PropertyValueCategory valueCategory,
            IMeasureUnit unit, IEnumDefinition valueEnum, string constraintSet, AccessRight accessRight,
            int opcPropertyId, IEnumerable<ProtocolSpecification> protocolSpecifications, int sortGroup)
        {
            ID = id;
            BaseID = baseId;
            Name = name;
            Description = description;
            Type = type;
            TypeOfValue = typeOfValue;
            ValueType = valueType;
            DefaultValue = defaultValue;
            ValueCategory = valueCategory;
            Unit = unit;
            ValueEnum = valueEnum;
            ConstraintSet = constraintSet;
            AccessRight = accessRight;
            OPCPropertyID = opcPropertyId;
            ProtocolSpecifications = protocolSpecifications;
        }

        public int ID { get; }
        public int BaseID { get; }
        public string Name { get; }
        public string Description { get; }
        public PropertyType Type { get; }
        public Type TypeOfValue { get; }
        public PropertyValueType ValueType { get; }
        public object DefaultValue { get; }
        public PropertyValueCategory ValueCategory { get; }
        public IMeasureUnit Unit { get; }
        public IEnumDefinition ValueEnum { get; }
        public string ConstraintSet { get; }
        public AccessRight AccessRight { get; }
        public int OPCPropertyID { get; }
        public IEnumerable<ProtocolSpecification> ProtocolSpecifications { get; }
        public IEnumerable<IValueRange> Ranges => _ranges;

        public void AddRange(ValueRange range)
        {
            _ranges.Add(range);
        }
    }
}
