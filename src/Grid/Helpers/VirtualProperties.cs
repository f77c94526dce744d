/*
 * Builds virtual-device property definitions, properties and enums, creating each property through
 * the address space given to the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using OPCBase;

namespace Grid.Helpers
{
	public class VirtualProperties
	{
		private readonly IAddressSpaceCommon _talsator;

		public VirtualProperties(IAddressSpaceCommon addressSpace)
		{
			_talsator = addressSpace;
		}

		public IProperty CreateProperty(PropertyType type, string name, string description, object defaultValue)
		{
			// Same as CreatePropertyEnum with no enum list.
			return CreatePropertyEnum(type, name, description, null, defaultValue);
		}

		public IProperty CreatePropertyEnum(PropertyType type, string name, string description, IEnumDefinition enumList, object defaultValue)
		{
			// The default value is set both on the definition and as the new property's initial
			// value.
			return _talsator.NewProperty(CreatePropertyDefinition(1000000000, type, name, description, enumList, defaultValue), defaultValue, null);
		}

		public IPropertyDefinition CreatePropertyDefinition(int id, PropertyType type, string name, string description, IEnumDefinition enumList, object defaultValue)
		{
			// Fills in no unit, ReadWrite access and no constraints.
			return CreatePropertyDefinitionEx(id, type, name, description, enumList, defaultValue, null, AccessRight.ReadWrite, null);
		}

		public IPropertyDefinition CreatePropertyDefinitionEx(int id, PropertyType type, string name, string description, IEnumDefinition enumList, object defaultValue, IMeasureUnit unit, AccessRight accessRight, string constaints)
		{
			// Every definition gets the DEVICE_VIRTUAL value kind and the INDEFINED category; the
			// caller's PropertyType is passed separately.
			return new PropertyDefinition(1000000000, id, name, description, type, Utils.GetValueType(PropertyValueType.DEVICE_VIRTUAL), PropertyValueType.DEVICE_VIRTUAL, defaultValue, PropertyValueCategory.INDEFINED, unit, enumList, constaints, accessRight);
		}

		public static IEnumDefinition CreateEnum(IEnumerable<IEnumValue> vals)
		{
			// The enum gets a fixed name, and vals is copied into a new list.
			return new EnumDefinition(1000000000, "Виртуальный", vals.ToList());
		}
	}
}
