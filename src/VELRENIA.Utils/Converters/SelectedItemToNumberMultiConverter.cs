/*
 * Turns a bound item and a list into the item's one-based position, returned as the binding's
 * target type; an item missing from the list gives 0, and converting back is not supported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VELRENIA.Utils.Converters
{
    public class SelectedItemToNumberMultiConverter : System.Windows.Data.IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null)
                return System.Windows.DependencyProperty.UnsetValue;
            
            // Fewer than two values, or a second value that is not an IList, yields UnsetValue;
            // values after the second are ignored.
            if (values.Count() < 2)
                return System.Windows.DependencyProperty.UnsetValue;
            
            var collection = values[1] as IList;
            
            if (collection == null)
                return System.Windows.DependencyProperty.UnsetValue;
            
            // Example: an item at index 2 becomes 3; ChangeType throws if the target type cannot
            // take an int.
            return System.Convert.ChangeType(collection.IndexOf(values[0]) + 1, targetType);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
