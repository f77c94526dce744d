/*
 * Extension helpers that read object properties as strings, read typed defaults from a
 * definition's static properties, and test properties by definition type and owner type for use as
 * predicates.
 */
using System;
using Grid;

namespace TalriVex
{
	public static class FunctProperty
	{
		/// <summary>
		/// Returns "-" rather than null when the object has no such property.
		/// </summary>
		internal static string GetGUID(this IObject Object)
		{
			IProperty p = Object.FindProperty(PropertyType.uGUID);
			if (p == null)
				return "-";
			return p.Value.ToString();
		}

		internal static string GetMAC(this IObject Object)
		{
			IProperty p = Object.FindProperty(PropertyType.МАС_Address);
			if (p == null)
				return "-";
			return p.Value.ToString();
		}

		public static T GetPropertyStaticValue<T>( this IObject Object, PropertyType property, T defValue )
		{
			return GetPropertyStaticValue<T>(Object.Definition, property, defValue);
		}

		/// <summary>
		/// Falls back to defValue when the static property is absent. Enum targets go through
		/// Convert.ToInt64 and Enum.ToObject; other types use Convert.ChangeType on the stored
		/// default.
		/// </summary>
		public static T GetPropertyStaticValue<T>( this IObjectDefinition Object, PropertyType property, T defValue )
		{
			IPropertyDefinition prop = Object.PropertyStaticByType(property);
			if (prop == null)
				return defValue;
			Type targetType = typeof(T);
			if (!targetType.IsEnum)
				return (T)Convert.ChangeType(prop.DefaultValue, targetType);
			return (T)Enum.ToObject(targetType, Convert.ToInt64(prop.DefaultValue));
		}

		/// <summary>
		/// Only a pLogicalType property whose owner is a PowerChannelNetwork qualifies.
		/// </summary>
		internal static bool IsLogicalTypeChannel(IProperty p)
		{
			return p.Definition.Type == PropertyType.pLogicalType
				&& Functions.EqualType(p.Owner, ObjectType.PowerChannelNetwork);			
		}

        public static bool IsSelectReserveChannel(IProperty p)
        {
            return p.Definition.Type == PropertyType.pReserveChannelForMasterServer && p.CheckTag(TagID.НастраиваемыйСписок_ПКВС); 
        }

		internal static bool IsNameChannelServer(IProperty p)
		{
			return p.Definition.Type == PropertyType.pNameChannel
				&& Functions.EqualType(p.Owner, ObjectType.Channel);			
		}

		internal static bool IsNewGUID(IProperty prop)
		{
			return prop.Definition.Type == PropertyType.uGUID;
		}

		/// <summary>
		/// Matches any of the four KoeffCEE property types.
		/// </summary>
		internal static bool IsKoeffCEE(IProperty prop)
		{
			return prop.Definition.Type == PropertyType.KoeffCEETo
				|| prop.Definition.Type == PropertyType.KoeffCEEPo
				|| prop.Definition.Type == PropertyType.KoeffCEETo24
				|| prop.Definition.Type == PropertyType.KoeffCEEPo24;
		}
	}
}
