/*
 * Marks a property with a format string, read back through StringFormat.
 */
using System;

namespace VELRENIA.Utils
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ViewPresetAttribute: Attribute
    {
        public string StringFormat { get; private set; }

        public ViewPresetAttribute(string stringFormat)
        {
            this.StringFormat = stringFormat;
        }
    }
}
