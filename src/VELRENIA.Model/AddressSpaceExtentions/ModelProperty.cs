/*
 * Lets callers read and write device properties as model objects instead of raw values.
 * PropertyValueParser holds a pair of conversion delegates. ModelProperty runs ToModel over the
 * base Value when read and FromModel when written. The extension methods find a ModelProperty
 * directly, through an aggregated property's sources, or by type on an owner. They then coerce the
 * result to the requested type and fall back to a default when nothing is found.
 */
using System;
using System.Linq;
using Grid;
using Thread.Utils;

namespace VELRENIA.Model.AddressSpaceExtentions
{
    public class PropertyValueParser
    {
        public readonly Func<object, object> ToModel;
        public readonly Func<object, object> FromModel;

        public PropertyValueParser(Func<object, object> toModel, Func<object, object> fromModel)
        {
            ToModel = toModel;
            FromModel = fromModel;
        }
    }
    
    /// <summary>
    /// Conversion happens on every access, so ModelValue has no cached state and always reflects
    /// the current raw Value.
    /// </summary>
    public class ModelProperty : Property
    {
        private readonly PropertyValueParser _parser;

        public ModelProperty(PropertyValueParser parser, ISynchronizable sync, Int32 id, Int32 handle, IPropertyDefinition definition, Source source = Source.Device) : base(sync, id, handle, definition, source)
        {
            _parser = parser;
        }

        public object ModelValue 
        {
            get
            {
                try
                {
                    // If conversion throws, the raw value is returned, so callers may get an
                    // unconverted type.
                    return _parser.ToModel(Value);
                }
                catch
                {
                    return Value;
                }
            }
            // Setting converts back through the parser; its exceptions are not caught.
            set { Value = _parser.FromModel(value); }
        }
    }

    public static class ParsedPropertyExtentions
    {
        /// <summary>
        /// Works out the result step by step. A value already of type T is returned as is. For an
        /// enum, a boxed int 5 becomes the enum member with value 5. Anything else goes through
        /// ChangeType, so an int 5 requested as long gives 5L. Failures from ChangeType or
        /// Convert.ToInt64 are not caught and reach the caller.
        /// </summary>
        public static T GetModel<T>(this IPropertyBase property, T defaultValue = default(T))
        {
            var parsed = property as ModelProperty;
            if (parsed == null)
            {
                var agregated = property as AggregatedProperty;
                if (agregated == null)
                    return defaultValue;
                // For aggregated properties, the first model source supplies the value.
                parsed = agregated.Sources.OfType<ModelProperty>().FirstOrDefault();
                if (parsed == null)
                    return defaultValue;
            }
            var newValue = parsed.ModelValue;
            if (newValue == null)
                return defaultValue;
            if (newValue is T)
                return (T)newValue;
            // Enums are built from an integer because ChangeType cannot convert to an enum type.
            if (typeof(T).IsEnum)
                return (T)Enum.ToObject(typeof(T), Convert.ToInt64(newValue));
            return (T)Convert.ChangeType(newValue, typeof(T));
        }        
        
        public static void SetModel(this IPropertyBase property, object value)
        {
            var parsed = property as ModelProperty;
            // Properties without a parser are left unchanged, without error.
            if (parsed != null)
                parsed.ModelValue = value;
        }

        /// <summary>
        /// A type the owner does not have yields the default without touching any parser.
        /// </summary>
        public static T GetModel<T>(this IObjectBase owner, PropertyType type, T defaultValue = default(T))
        {
            IPropertyBase property = owner[type];
            return property == null ? defaultValue : property.GetModel(defaultValue);
        }

        /// <summary>
        /// A type the owner does not have is skipped silently, matching SetModel on a single
        /// property.
        /// </summary>
        public static void SetModel(this IObjectBase owner, PropertyType type, object value)
        {
            var property = owner[type];
            if (property != null)
                property.SetModel(value);
        }
    }
}
