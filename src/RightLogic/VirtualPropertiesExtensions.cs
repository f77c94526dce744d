using System;
using System.Collections.Generic;
using System.Linq;
using Grid;

namespace RightLogic
{
	/// <summary>
	/// методы расширения для работы с коллекцией виртуальных свойств
	/// </summary>
	public static class VirtualPropertiesExtensions
	{
		/// <summary>
		/// получить значение преобразованное в зависимости от типа свойства
		/// </summary>
		/// <param name="properties"></param>
		/// <param name="pt"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static object GetPropertyValue(this IEnumerable<IPropertyBase> properties, PropertyType pt, object defaultValue)
		{
			// A null collection yields defaultValue; an empty one or no match also falls through
			// to it.
			if (properties != null)
			{
				// Returns the raw value of the first property whose definition type matches; later
				// matches are ignored and no conversion is done.
				foreach (var prp in properties.Where(property => property.Definition.Type == pt))
					return prp.Value;
			}

			return defaultValue;
		}

		/// <summary>
		/// Возвращает технологическое свойство соответствующего типа из коллекции объекта.
		/// Если такое свойство отсутствует или коллекция пуста, возвращает запасное значение.
		/// </summary>
		/// <typeparam name="T"> Тип, к которому необходимо привести свойство </typeparam>
		/// <param name="properties"> Коллекция свойств для поиска свойства </param>
		/// <param name="pt"> Тип виртуального свойства в соответствии с "техническими только чтение данные"</param>
		/// <param name="defaultValue"> Запасное значение </param>
		public static T GetPropertyValue<T>(this IEnumerable<IPropertyBase> properties, PropertyType pt, T defaultValue)
		{
			var prop = properties?.FirstOrDefault(p => p.Definition.Type == pt);

			// Missing property gives defaultValue, but a found property with a null value still
			// goes through conversion.
			if (prop == null)
				return defaultValue;
			var t = typeof(T);
			// return convert
			if (!t.IsEnum)
			{
				// Non-enum targets go through Convert.ChangeType, so a value that cannot convert
				// throws rather than returning defaultValue.
				return (T)Convert.ChangeType(prop.Value, t);
			}

			// Enums are built from the value read as Int64, so a stored value of 3 becomes the
			// member numbered 3 even if it is undefined.
			return (T)Enum.ToObject(t, Convert.ToInt64(prop.Value));
		}
	}
}
