/*
 * Formats journal records. GetText builds a one-line Russian description of a record's fields,
 * followed by any extended data as text. EncodeValue turns a record's boxed value into a string
 * plus a TypeOfValue tag that tells how to parse it back.
 */
using Valnevia.Journal.Model.Entity;
using Valnevia.Journal.Model.Properties;
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Valnevia.Journal
{
    internal static class RecordExtentions
    {
        public static string GetText(this Record record, string productName, string moduleName)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(string.Format("Продукт: {0}, модуль: {1}, хост: {2}", productName, moduleName, record.Host));
            // The source host appears only when it is set and differs from Host, so a record from
            // its own host reads "хост: A" with no source part.
            if (!string.IsNullOrEmpty(record.SourceHost) && record.Host != record.SourceHost)
            {
                builder.Append(string.Format(", хост-источник: {0}", record.SourceHost));
            }
            if (!string.IsNullOrEmpty(record.User))
            {
                // The user is appended without a label, unlike the other fields.
                builder.Append(string.Format(", {0}", record.User));
            }
            builder.Append(string.Format(", код: {0}", record.Code));
            if (!string.IsNullOrEmpty(record.Parameter))
            {
                builder.Append(string.Format(", параметр: {0}", record.Parameter));
            }
            if (record.Value != null)
            {
                builder.Append(string.Format(", значение: {0}", record.Value));
            }
            builder.Append(string.Format(", время: {0}", record.Timestamp));
            if (record.ExtendedData != null)
            {
                // Extended data starts on a new line and is decoded by StreamReader, which reads
                // UTF-8 unless the bytes begin with a byte order mark.
                builder.AppendLine();

                MemoryStream memoryStream = new MemoryStream(record.ExtendedData);
                StreamReader streamReader = new StreamReader(memoryStream);

                builder.Append(streamReader.ReadToEnd());
            }
            return builder.ToString();
        }

        public static string EncodeValue(this Record record, out TypeOfValue typeOfValue)
        {
            // A null value gets the String tag with null text.
            if (record.Value == null)
            {
                typeOfValue = TypeOfValue.String;
                return null;
            }

            // Type patterns match the boxed runtime type exactly, so a boxed int 5 gives Int and
            // "5", never Long.
            switch (record.Value)
            {
                case bool v:
                    typeOfValue = TypeOfValue.Bool;
                    return v.ToString();
                case string v:
                    typeOfValue = TypeOfValue.String;
                    return v;
                case sbyte v:
                    typeOfValue = TypeOfValue.SByte;
                    return v.ToString();
                case byte v:
                    typeOfValue = TypeOfValue.Byte;
                    return v.ToString();
                case char v:
                    typeOfValue = TypeOfValue.Char;
                    return v.ToString();
                case short v:
                    typeOfValue = TypeOfValue.Short;
                    return v.ToString();
                case ushort v:
                    typeOfValue = TypeOfValue.UShort;
                    return v.ToString();
                case int v:
                    typeOfValue = TypeOfValue.Int;
                    return v.ToString();
                case uint v:
                    typeOfValue = TypeOfValue.UInt;
                    return v.ToString();
                case long v:
                    typeOfValue = TypeOfValue.Long;
                    return v.ToString();
                case ulong v:
                    typeOfValue = TypeOfValue.ULong;
                    return v.ToString();
                case float v:
                    typeOfValue = TypeOfValue.Float;
                    // Float and double use the invariant culture, so the separator is always a
                    // dot: 1.5 becomes "1.5" whatever the thread culture.
                    return v.ToString("G", CultureInfo.InvariantCulture);
                case double v:
                    typeOfValue = TypeOfValue.Double;
                    return v.ToString("G", CultureInfo.InvariantCulture);
                case DateTime v:
                    typeOfValue = TypeOfValue.DateTime;
                    // The round-trip format "o" keeps the full fraction of a second and, for
                    // DateTimeOffset, the offset.
                    return v.ToString("o");
                case DateTimeOffset v:
                    typeOfValue = TypeOfValue.DateTimeOffset;
                    return v.ToString("o");
                case byte[] v:
                    typeOfValue = TypeOfValue.ByteArray;
                    // Bytes become Base64; for example, {1, 2, 3} gives "AQID".
                    return Convert.ToBase64String(v);
            }
            // Any other type, such as decimal or Guid, throws, and the resource message receives
            // the type.
            throw new InvalidOperationException(string.Format(Resources.UnsupportedValueType, record.Value.GetType()));
        }
    }
}
