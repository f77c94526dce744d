/*
 * Holds one dictionary property type as fixed data that serves both the OPC interface and Grid's
 * interface, together with checks derived from that data. The shorter constructor chains to the
 * full one with OPCPropertyID -1, no protocol specifications and sort group 0. Ranges and Tags are
 * the only parts that can change after construction, through AddRange and the Tags list. The
 * checks are worked out from ValueType, ConstraintSet and ValueEnum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;

namespace OPCBase
{
    /// <summary>
    /// A property type of the dictionary, for both the OPC side and the model's side (Grid). An
    /// OPCPropertyID of -1 means the property is not in OPC.
    /// </summary>
    public class PropertyDefinition : IPropertyDefinition, Grid.IPropertyDefinition
    {
        /// <summary>
        /// Ranges exposes this list as a sequence, and AddRange is the only code here that adds to
        /// it.
        /// </summary>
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
            // The sequence is stored as passed, and ProtocolSpecification(string) enumerates it
            // again on each call.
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
        /// <summary>The dictionary's tags of the property.</summary>
        public IList<TagID> Tags { get; } = new List<TagID>();

        /// <summary>
        /// IEnumerable's covariance lets the same sequence of ProtocolSpecification serve Grid as
        /// IProtocolSpecification, with no copy made.
        /// </summary>
        IEnumerable<IProtocolSpecification> Grid.IPropertyDefinition.ProtocolSpecifications => ProtocolSpecifications;

        /// <summary>
        /// The specification of the property in the protocol ("DLMS", "DLMS_META"…), or empty (callers test it with Contains).
        /// </summary>
        public string ProtocolSpecification(string protocol)
        {
            // If a protocol appears twice, the first entry wins. A missing protocol and a null
            // Specification both give string.Empty, so a caller's Contains test is simply false.
            return ProtocolSpecifications.FirstOrDefault(p => p.Protocol == protocol)?.Specification ?? string.Empty;
        }

        public bool LinkedWithEnum()
        {
            return ValueEnum != null;
        }

        /// <summary>
        /// Signed and unsigned integers, single and double floats and Currency count as numeric;
        /// any other ValueType gives false.
        /// </summary>
        public bool IsNumberic()
        {
            switch (ValueType)
            {
                case PropertyValueType.I1: case PropertyValueType.I2: case PropertyValueType.I4:
                case PropertyValueType.UI1: case PropertyValueType.UI2: case PropertyValueType.UI4:
                case PropertyValueType.R4: case PropertyValueType.R8: case PropertyValueType.Currency:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>The pattern a text value must match: the constraint set, when one is given.</summary>
        public string RegularExpression()
        {
            return ConstraintSet;
        }

        public int MinLength()
        {
            // Together with MaxLength, this puts no limit on text length: every length from 0 to
            // int.MaxValue is accepted.
            return 0;
        }

        public int MaxLength()
        {
            return int.MaxValue;
        }

        public bool CheckTag(TagID tag)
        {
            // Uses TagID's own equality through List.Contains; a tag added twice changes nothing.
            return Tags.Contains(tag);
        }

        public void AddRange(ValueRange range)
        {
            // Takes the concrete ValueRange but keeps it as IValueRange; Ranges yields the ranges
            // in the order they were added.
            _ranges.Add(range);
        }
    }
}
