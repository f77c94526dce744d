/*
 * Builds properties that are not read from the stored object model: each property gets a freshly
 * made definition and is then instantiated through the address space held in the constructor.
 * Definitions come either from copying an existing definition, with its IDs negated, or from a
 * type, name and description, with the value typed as string and the fixed ID 1000000000. The
 * FindOrCreate methods first look for an existing property of the requested type and fall back to
 * building one from scratch. The static helpers build enum definitions that can be passed in as
 * value lists for these properties.
 */
using Grid;
using OPCBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using IObjectDefinition = Grid.IObjectDefinition;
using IProperty = Grid.IProperty;
using IPropertyDefinition = Grid.IPropertyDefinition;

namespace RightLogic
{
    /// <summary>
    /// Класс для вспомогательных операций. Нужен для создания виртуальных свойств
    /// </summary>
    public class VirtualProperties
    {
        /// <summary>
        /// Address space whose NewProperty call turns every definition built here into a property
        /// instance.
        /// </summary>
        private readonly IAddressSpaceCommon _talsator;

        public VirtualProperties(IAddressSpaceCommon addressSpace)
        {
            _talsator = addressSpace;
        }

        /// <summary>
        /// Ищет и возвращает свойств по типу или создает новое и возвращает.
        /// </summary>
        /// <param name="node"> node.Properties для поиска свойства </param>
        /// <param name="type"> Тип свойства</param>
        /// <param name="name"> Отображаемое имя свойства</param>
        /// <param name="description"> Описание свойства</param>
        /// <param name="defaultValue"> Значение, вернувшееся при отсутствии необходимого свойства</param>
        /// <param name="fill"> Заполнять ли свойство значением по умолчанию?</param>
        /// <returns> Свойство по типу или созданное </returns>
        public IProperty FindOrCreateProperty(IObjectDefinition node, PropertyType type, string name, string description, object defaultValue,
             bool fill = false)
        {
            // Takes the first definition of a matching type, so if several share the type, the
            // later ones are never used; null here sends CreateProperty down the from-scratch
            // path.
            var propertyDefinition = node.Properties.FirstOrDefault(p => p.Type == type);
            return CreateProperty(propertyDefinition, type, name, description, defaultValue, fill);
        }

        public IProperty FindOrCreateProperty(IObjectBase node, PropertyType type, string name, string description, object defaultValue,
             bool fill = false)
        {
            // When the object already has a property of this type, the copy is made from its
            // definition, and name, defaultValue and fill are not used on that path.
            var property = node[type];
            return property == null
                ? CreateProperty(null, type, name, description, defaultValue, fill)
                : CreatePropertyByDef(property.Definition, description);
        }

         public IProperty CreateProperty(IPropertyDefinition prop, PropertyType type, string name, string description,
            object defaultValue, bool fill = false)
		 {
			 // With a definition, name and default come from that definition and the given ones
			 // are not used; without one, a new string-typed definition is built from the
			 // arguments.
			 var property = prop != null
                 ? CreatePropertyByDef(prop, description)
                 : CreateProperty(type, name, description, defaultValue);

			 // Setting Value after creation overrides whatever default NewProperty put in.
			 if (fill)
				 property.Value = defaultValue;

			 return property;
		 }

		/// <summary>
		/// Создает IProperty
		/// </summary>
		/// <param name="type"> PID из PropertyType</param>
		/// <param name="name"> Отображаемое имя свойства</param>
		/// <param name="description"> Описание свойства</param>
		/// <returns> Созданное IProperty </returns>
        public IProperty CreateProperty(PropertyType type, string name, string description) 
		{
			// Passing null for both list and default gives a property with no enum values and no
			// starting value.
			return CreatePropertyEnum(type, name, description, null, null);
		}

        public IProperty CreateProperty(PropertyType type, string name, string description, object defaultValue)
        {
            return CreatePropertyEnum(type, name, description, null, defaultValue);
        }

		/// <summary>
		/// Создает IProperty по определениею свойства
		/// </summary>
		/// <param name="def"> Определение свойства, на основе которого будет создано Property</param>
		/// <param name="description"> Описание свойства</param>
		/// <returns> Созданное IProperty </returns>
		public IProperty CreatePropertyByDef(IPropertyDefinition def, string description)
		{
			// Keeps the source definition's access right, since CreatePropertyByDefEx gets exactly
			// that value and not zero.
			return CreatePropertyByDefEx(def, description, def.AccessRight);
		}

	    public IProperty CreatePropertyId(int id, PropertyType type, string name, string description, object defaultValue)
	    {
			return CreatePropertyIdEnum(id, type, name, description, null, defaultValue);
	    }

	    public IProperty CreatePropertyEx(PropertyType type, string name, string description, object defaultValue, IMeasureUnit unit,
		    AccessRight accessRight, string constaints)
	    {
		    return CreatePropertyEnumEx(type, name, description, null, defaultValue, unit, accessRight, constaints);
	    }

	    public IProperty CreatePropertyByDefEx(IPropertyDefinition def, string description, AccessRight accessRight)
	    {
			// Both IDs are negated, so a definition with ID 42 and base ID 7 is copied as -42 and
			// -7; an accessRight of 0 falls back to the source definition's right.
			var prop = new PropertyDefinition(-def.ID, -def.BaseID, def.Name, description, def.Type,
                def.TypeOfValue, def.ValueType, def.DefaultValue, def.ValueCategory, def.Unit,
				def.ValueEnum, def.ConstraintSet, (accessRight == 0) ? def.AccessRight : accessRight, -1, Dictionary.EmptyProtoSpecs, 0);

			// Ranges are copied one at a time with a cast to ValueRange, which throws if a range
			// has another runtime type; a null range list is skipped.
			if (def.Ranges != null)
				foreach (var range in def.Ranges)
					prop.AddRange((ValueRange)range);

			// The property is seeded with the source definition's default, not with any default
			// the caller passed.
			return _talsator.NewProperty(prop, def.DefaultValue);
		}

        public IProperty CreatePropertyEnum(PropertyType type, string name, string description, IEnumDefinition enumList, object defaultValue)
        {
			// Uses the fixed ID 1000000000 for both the first and second definition arguments.
			return _talsator.NewProperty(CreatePropertyDefinition(1000000000, type, name, description, enumList, defaultValue), defaultValue);
        }

	    public IProperty CreatePropertyEnumEx(PropertyType type, string name, string description, IEnumDefinition enumList, object defaultValue, 
		    IMeasureUnit unit, AccessRight accessRight, string constaints)
	    {
		    return _talsator.NewProperty(CreatePropertyDefinitionEx(1000000000, type, name, description, enumList, defaultValue, unit, accessRight, constaints),
			    defaultValue);
	    }

		public IProperty CreatePropertyIdEnum(int id, PropertyType type, string name, string description, IEnumDefinition enumList, object defaultValue)
		{
			return _talsator.NewProperty(CreatePropertyDefinition(id, type, name, description, enumList, defaultValue), defaultValue);
		}

        public IPropertyDefinition CreatePropertyDefinition(int id,  PropertyType type, string name, string description, IEnumDefinition enumList,
            object defaultValue)
        {
            // Defaults to read and write access, with no unit and no constraints.
            return CreatePropertyDefinitionEx(id, type, name, description, enumList, defaultValue, null, AccessRight.Read | AccessRight.Write, null);
        }

	    public IPropertyDefinition CreatePropertyDefinitionEx(int id, PropertyType type, string name, string description, IEnumDefinition enumList, 
		    object defaultValue, IMeasureUnit unit, AccessRight accessRight, string constaints)
	    {
		    // The first argument is always 1000000000, and the caller's id goes in the slot that
		    // CreatePropertyByDefEx fills with the base ID; the value type is always string, with
		    // a simple value type and an undefined category.
		    return new PropertyDefinition(1000000000, id, name, description, type,
			    typeof(string), PropertyValueType.simple, defaultValue, PropertyValueCategory.undefined,
			    unit, enumList, constaints, accessRight, -1, Dictionary.EmptyProtoSpecs, 0);
	    }

		/// <summary>
		/// Returns an empty, mutable list to fill with id and name pairs before handing it to
		/// CreateEnum.
		/// </summary>
		public static IList<KeyValuePair<int, String>> CreateEnumList()
        {
            return new List<KeyValuePair<int, String>>();
        }

		public static IEnumDefinition CreateEnum(IEnumerable<IEnumValue> vals)
		{
			// The values are materialised into a new list, so later changes to the source sequence
			// do not reach the definition.
			return new EnumDefinition(1000000000, "Виртуальный", vals.ToList());
		}

		public static IEnumDefinition CreateEnum(IEnumerable<KeyValuePair<int, String>> vals)
       {
			// Each pair's key is the enum value's id and also, formatted with the invariant
			// culture, its code; the pair's value is the display name, and duplicate keys are not
			// checked.
			var enumVals = new List<IEnumValue>();

			// create enums (only name)
			foreach (KeyValuePair<int, String> pair in vals)
				enumVals.Add(new EnumValue(1, pair.Key, pair.Key.ToString(CultureInfo.InvariantCulture), pair.Value, ""));

			return new EnumDefinition(1000000000, "Виртуальный", enumVals);
        }

        public static IEnumDefinition CreateEnum(params String[] vals)
        {
            var enumVals = new List<IEnumValue>();

			// Ids follow argument position, so CreateEnum("Off", "On") gives 0 for "Off" and 1 for
			// "On"; no arguments gives an empty enum.
			var i = 0;
            // create enums (only name)
            foreach (String val in vals)
            {
				// Invariant culture keeps the code string free of any culture-specific number
				// formatting.
				enumVals.Add(new EnumValue(1, i, i.ToString(CultureInfo.InvariantCulture), val, ""));
                i++;
            }

            return new EnumDefinition(1000000000, "Виртуальный", enumVals);
        }

        public static IEnumDefinition AddElementToEnum(IEnumDefinition values, int idValue, string value)
        {
            // Adds to the definition's own Values collection and returns the same instance, so
            // every holder of that definition sees the new entry; duplicate ids are not checked.
            values.Values.Add(new EnumValue(1, idValue, idValue.ToString(CultureInfo.InvariantCulture), value, ""));
            return values;
        }
    }
}
