/*
 * Turns a property's attributes into the column settings that ColumnDataGridBehavior uses.
 */
using System;
using System.ComponentModel;

namespace VELRENIA.Utils
{
    public static class PropertyDescriptorExtention
    {
        public class ColumnViewPreset
        {
            public string ColumnName { get; set; }
            public string StringFormat { get; set; }
        }

        /// <summary>
        /// Returns null when the descriptor is null or has no DisplayName, or only the default one.
        /// Otherwise the preset holds the display name, plus the StringFormat of
        /// ViewPresetAttribute when that attribute exists.
        /// </summary>
        public static ColumnViewPreset ToColumnViewPreset(this PropertyDescriptor pd)
        {
            ColumnViewPreset r = null;

            if (pd != null)
            {
                var displayNameAttribute = pd.Attributes[typeof(DisplayNameAttribute)] as DisplayNameAttribute;

                if (displayNameAttribute == null || displayNameAttribute.Equals(DisplayNameAttribute.Default)) { return r; }

                r = new ColumnViewPreset { ColumnName = displayNameAttribute.DisplayName };

                var viewPresetAttribute = pd.Attributes[typeof(ViewPresetAttribute)] as ViewPresetAttribute;

                if (viewPresetAttribute != null)
                {
                    r.StringFormat = viewPresetAttribute.StringFormat;
                }
            }

            return r;
        }
    }
}
