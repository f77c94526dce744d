using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using UpdateManager.Core;

namespace VELRENIA.RCD.View
{
    /// <summary>
    /// Converts objects of type <see cref="System.Enum"/> via their attached 
    /// <see cref="System.ComponentModel.DescriptionAttribute"/>
    /// </summary>
    public class EnumDescriptionConverter : IValueConverter
    {
        /// <summary>
        /// Converts an <see cref="System.Enum"/> value to a string via their attached 
        /// <see cref="System.ComponentModel.DescriptionAttribute"/>.
        /// Also converts <see cref="System.Collections.IEnumerable"/> collections containing objects of 
        /// type <see cref="System.Enum"/>
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>
        /// If a single <see cref="System.Enum"/> object is converted, the return is a string
        /// if a <see cref="System.Collections.IEnumerable"/> of <see cref="System.Enum"/>
        /// is passed, the return is List{string} containing the <see cref="System.ComponentModel.DescriptionAttribute"/>
        /// value for each item.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Checked first. A string is IEnumerable, so a string value yields an empty list, not
            // the error text.
            var collectionConvert = TryConvertEnumerable(value);
            if (collectionConvert != null)
                return collectionConvert;

            var enumValue = value as Enum;
            // A non-enum value returns a message instead of throwing.
            return enumValue == null ? ("Value is not an Enum: " + value) : Package.GetEnumDescription(enumValue);
        }

        private object TryConvertEnumerable(object value)
        {
            var enumerable = value as IEnumerable;
            // Items that are not enums are skipped, and an empty collection gives an empty list.
            return enumerable != null ? enumerable.OfType<Enum>().Select(e => Package.GetEnumDescription(e)).ToList() : null;
        }

        /// <summary>
        /// Converts a string back to the <see cref="System.Enum"/> value of <paramref name="targetType"/>
        /// whose description matches it
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string input gives null instead of an exception.
            if (!(value is string))
                return null;

            // The comparison is exact and case-sensitive, and the first match wins if descriptions
            // repeat. GetValues throws if targetType is not an enum type.
            foreach (var item in Enum.GetValues(targetType))
            {
                if (Package.GetEnumDescription(item as Enum) == (string)value)
                    return item;
            }

            // A string matching no description is an error, not null.
            throw new ArgumentException("Unable to match string to Enum description");
        }
    }
}
