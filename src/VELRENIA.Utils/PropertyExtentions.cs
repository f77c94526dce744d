/*
 * Reads protocol specification strings attached to properties and property definitions. Instance
 * "DLMS" specs get a number from the owner formatted in, definition specs are cached per
 * definition, and semicolon-separated key=value attributes are parsed from "DLMS" or "DLMS_META"
 * specs into typed values with a fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;

namespace VELRENIA.Utils
{
	public static class PropertyExtentions
	{
        public const string DlmsMetaNotForFactoryReset = "NotReseted";

		public static string ValueToString(this IPropertyBase property)
		{
			// A null property or a null value both yield an empty string, never null.
			if (property != null && property.Value != null)
			{
				return property.Value.ToString();
			}

			return string.Empty;
		}

		public static string DLMSSpecs(this IPropertyBase property)
		{
			string specs = property.ProtocolSpecification("DLMS");
			if (!string.IsNullOrEmpty(specs))
			{
				// Puts the owner's GetNumber(1) minus one into any {0} placeholder; e.g. if
				// GetNumber(1) returns 3, {0} becomes 2.
				specs = string.Format(specs, property.Owner.GetNumber(1) - 1);
			}
			return specs;
		}

		public static string Name(this IPropertyBase property)
		{
			if (property.Owner == null)
			{
				return property.Definition.Description;
			}
			else
			{
				// The description serves as a format string, with the owner's name filling {0}.
				return string.Format(property.Definition.Description, property.Owner.Name);
			}
		}

		public static string DLMSSpecs(this IObjectBase source, PropertyType type)
		{
			IPropertyBase property = source[type];
			if (property != null)
			{
				return DLMSSpecs(property);
			}

			return null;
		}

		/// <summary>
		/// Shared by all callers and guarded by the lock below; it also keeps null or empty
		/// results, so each definition is queried once. No placeholder formatting is applied here.
		/// </summary>
		private static Dictionary<IPropertyDefinition, string> dlmsSpecsCacheByDef = new Dictionary<IPropertyDefinition, string>();
		public static string DLMSSpecs(this IPropertyDefinition property)
		{
			lock (dlmsSpecsCacheByDef)
			{
				string dlmsSpecs;
				if (dlmsSpecsCacheByDef.TryGetValue(property, out dlmsSpecs))
				{
					return dlmsSpecs;
				}
				else
				{
					dlmsSpecs = property.ProtocolSpecification("DLMS");
					dlmsSpecsCacheByDef[property] = dlmsSpecs;
					return dlmsSpecs;
				}
			}
		}

		private static T ParseDLMSAttribute<T>(string data, string metaAttribute, T defaultValue)
		{
			if (string.IsNullOrEmpty(data))
			{
				return defaultValue;
			}

			// A token matches if it contains metaAttribute anywhere, not only as its key; e.g.
			// "A=1;NotReseted=true" with "NotReseted" and bool gives true.
			string attribute = data.Split(";".ToArray(), StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(token => token.Contains(metaAttribute));
			if (string.IsNullOrEmpty(attribute))
			{
				return defaultValue;
			}

			string[] keyValuepair = attribute.Split("=".ToArray(), StringSplitOptions.RemoveEmptyEntries);

			if (keyValuepair.Length < 2)
			{
				return defaultValue;
			}

			if (string.IsNullOrEmpty(keyValuepair[1]))
			{
				return defaultValue;
			}

			// Uses T's type code, so text that cannot be converted makes Convert.ChangeType throw
			// instead of returning defaultValue.
			object value = Convert.ChangeType(keyValuepair[1], Type.GetTypeCode(typeof (T)));

			if (value != null)
			{
				return (T) value;
			}

			return defaultValue;
		}

		public static T DLMSSpecAttribute<T>(this IPropertyBase property, string metaAttribute, T defaultValue)
		{
			return ParseDLMSAttribute(property.DLMSSpecs(), metaAttribute, defaultValue);
		}

		public static T DLMSMetaAttribute<T>(this IPropertyBase property, string metaAttribute, T defaultValue)
		{
			return ParseDLMSAttribute(property.ProtocolSpecification("DLMS_META"), metaAttribute, defaultValue);
		}

		public static T DLMSMetaAttribute<T>(this IPropertyDefinition property, string metaAttribute, T defaultValue)
		{
			return ParseDLMSAttribute(property.ProtocolSpecification("DLMS_META"), metaAttribute, defaultValue);
		}
	}
}
