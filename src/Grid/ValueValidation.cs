/*
 * Checks whether a value fits a property definition before it is accepted. ValidateValue is the
 * entry point. Null passes. Numeric and boolean properties go to the range check, or to the
 * enumerated check when the property is linked with an enumeration. Strings go to the pattern and
 * length check, and any other value type passes unchecked. The enumerated check first runs the
 * range check, then tests each set bit for bit-mask categories or looks for a matching enum value
 * otherwise, with conversion failures reported as Invalid rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using OPCBase;

namespace Grid
{
    /// <summary>
    /// Набор методов для проверки корректности значений
    /// </summary>
    public static class ValueValidation
    {
        /// <summary>
        /// Проверяет значение на принадлежность его заданному диапазону
        /// </summary>
        /// <param name="propertyDefinition"></param>
        /// <param name="value"></param>
        /// <param name="ranges"></param>
        /// <returns></returns>
        public static ValidationResult ValidateValue(this IPropertyDefinition propertyDefinition, object value,
            IEnumerable<IValueRange> ranges = null)
        {
            if (value == null)
                return ValidationResult.Valid;

            // Ranges passed by the caller replace the definition's own Ranges; the definition's
            // ranges are used only when the argument is null.
            if (propertyDefinition.IsNumberic() || propertyDefinition.ValueType == PropertyValueType.Bool)
            {
                //значения Bool проверяем также как и числовые, несмотря на то, что в них может быть null (тройное состояние). 
                //См. функции valueIsValid(), getValueFormat() и проверку на "undefined" в grideditor.
                return propertyDefinition.LinkedWithEnum()
                    ? ValidateEnumeratedValue(propertyDefinition, ranges ?? propertyDefinition.Ranges, value)
                    : ValidateNumericValue(propertyDefinition, ranges ?? propertyDefinition.Ranges, value);
            }

            // Value types other than numeric, bool or string are accepted without any check.
            if (propertyDefinition.ValueType != PropertyValueType.String)
                return ValidationResult.Valid;

            return ValidateStringValue(propertyDefinition, value);
        }

        private static ValidationResult ValidateStringValue(IPropertyDefinition propertyDefinition, object value)
        {
            if (value == null)
                return ValidationResult.Valid;

            var res = ValidationResult.Valid;

            var sval = value.ToString();

            // A null or empty pattern skips the regex test. IsMatch succeeds when the pattern
            // matches any part of the text unless the pattern itself is anchored.
            var regMatch = propertyDefinition.RegularExpression();
            if (!string.IsNullOrEmpty(regMatch))
            {
                var reg = new Regex(regMatch);
                res = reg.IsMatch(sval) ? ValidationResult.Valid : ValidationResult.Invalid;
            }
            // A pattern mismatch is reported before the length limits are looked at.
            if (res != ValidationResult.Valid)
                return res;

            // For example, with MinLength 3 the text "ab" gives TooShort; otherwise the text is
            // checked against MaxLength.
            if (sval.Length < propertyDefinition.MinLength())
                return ValidationResult.TooShort;

            return sval.Length > propertyDefinition.MaxLength() ? ValidationResult.TooLong : ValidationResult.Valid;
        }

        private static ValidationResult ValidateEnumeratedValue(IPropertyDefinition property,
            IEnumerable<IValueRange> ranges, object value)
        {
            // The range check runs first, so a value outside the ranges is OutOfRange even if it
            // is an enum member.
            var res = ValidateNumericValue(property, ranges, value);
            if (res != ValidationResult.Valid)
                return res;

            if (!property.LinkedWithEnum())
                return ValidationResult.Valid;

            if (property.ValueCategory == PropertyValueCategory.GridBitMask ||
                property.ValueCategory == PropertyValueCategory.GridStrBitMask)
            {
                // Если свойство - битовая маска, то проверяем каждый бит и алиас с ним
                return ValidateBitMaskValue(property, ranges, value);
            }
            try
            {
                var dval = Convert.ToDouble(value);
                // Values and enum values are compared as doubles with a small tolerance, so an
                // integer value 2 matches an enum value stored as 2.0.
                return property.ValueEnum.Values.Any(enumDef => Math.Abs(Convert.ToDouble(enumDef.Value) - dval) < 0.000005)
                    ? ValidationResult.Valid
                    : ValidationResult.OutOfRange;
            }
            catch (Exception)
            {
                return ValidationResult.Invalid;
            }
        }

        private static ValidationResult ValidateBitMaskValue(IPropertyDefinition propertyDefinition,
            IEnumerable<IValueRange> ranges, object value)
        {
            if (!propertyDefinition.LinkedWithEnum())
                return ValidationResult.Valid;
            if (propertyDefinition.ValueCategory != PropertyValueCategory.GridBitMask &&
                propertyDefinition.ValueCategory != PropertyValueCategory.GridStrBitMask)
                return ValidationResult.Valid;
            try
            {
                // A negative or non-numeric value makes the conversion throw, which ends in
                // Invalid.
                var bits = Convert.ToUInt64(value);
                // 64 - количество бит ulong-переменной
                for (var bit = 0; bit < 64; bit++)
                {
                    // Each pass isolates one bit. For value 5, bits 0 and 2 are set, so masks 1
                    // and 4 must each be supported; a value of 0 has no set bits and passes.
                    var bitMask = (ulong)Math.Pow(2, bit);
                    // Проверка попадания в диапазоны
                    if ((bits & bitMask) != 0 && !IsSupportedMask(bitMask, propertyDefinition.ValueEnum.Values, ranges))
                        return ValidationResult.OutOfRange;
                }
                return ValidationResult.Valid;
            }
            catch (Exception)
            {
                return ValidationResult.Invalid;
            }
        }

        private static bool IsSupportedMask(ulong bitMask, IEnumerable<IEnumValue> enumValues, IEnumerable<IValueRange> ranges)
        {
            // With a non-null range list, the single-bit mask must fall inside at least one range.
            if (ranges != null && !ranges.Any(range => range.Min <= bitMask && bitMask <= range.Max))
                return false;
            // The bit must equal an enum value exactly, so an enum value that combines several
            // bits never matches a single bit.
            return enumValues.Any(enumDef => Convert.ToUInt64(enumDef.Value) == bitMask);
        }

        private static ValidationResult ValidateNumericValue(IPropertyDefinition propertyDefinition,
            IEnumerable<IValueRange> ranges, object value)
        {
            try
            {
                var dval = Convert.ToDouble(value);
                // With no ranges, any value that converts to double is Valid.
                if (ranges == null || !ranges.Any())
                    return ValidationResult.Valid;

                return ranges.Any(range =>
                {
                    if (dval < range.Min || dval > range.Max)
                        return false;
                    // The value must sit on a whole number of steps. With step 0.5, the value 2.5
                    // gives n = 5 and is accepted, while 2.25 gives n = 4.5 and is rejected. The
                    // tolerance on both sides lets a result like 2.9999999999999996 count as
                    // whole.
                    var n = dval / range.Step;
                    var frac = n - Math.Floor(n);
                    return !(frac > 0.00005 && frac < 1 - 0.00005);
                }) ? ValidationResult.Valid : ValidationResult.OutOfRange;
            }
            catch (Exception)
            {
                return ValidationResult.Invalid;
            }
        }
    }
}
