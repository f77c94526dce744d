/*
 * Static helpers: one builds a connection string that names a dictionary file, and the other maps
 * a PropertyValueType to the .NET type that holds its values.
 */
using System;
using System.Data.Common;
using Grid;

namespace OPCBase
{
    public static class Utils
    {
        /// <summary>
        /// The connection string naming a dictionary file: "Data Source=path".
        /// </summary>
        public static string CreateConnectionString(string dictionaryBase)
        {
            // The builder quotes or escapes the path when needed, so a path containing a semicolon
            // stays one value.
            return new DbConnectionStringBuilder { { "Data Source", dictionaryBase } }.ConnectionString;
        }

        /// <summary>
        /// The .NET type of a VARIANT value type; object for a type that is no VARIANT.
        /// </summary>
        public static Type GetValueType(PropertyValueType valueType)
        {
            // Each integer case maps to the .NET type of the same width and sign, e.g. I2 to
            // 16-bit short and UI4 to 32-bit uint.
            switch (valueType)
            {
                case PropertyValueType.I1: return typeof(sbyte);
                case PropertyValueType.I2: return typeof(short);
                case PropertyValueType.I4: return typeof(int);
                case PropertyValueType.UI1: return typeof(byte);
                case PropertyValueType.UI2: return typeof(ushort);
                case PropertyValueType.UI4: return typeof(uint);
                case PropertyValueType.R4: return typeof(float);
                case PropertyValueType.R8: return typeof(double);
                case PropertyValueType.Currency: return typeof(decimal);
                case PropertyValueType.Date: return typeof(DateTime);
                case PropertyValueType.String: return typeof(string);
                case PropertyValueType.Bool: return typeof(bool);
                case PropertyValueType.Array: return typeof(byte[]);
                // Any unlisted member falls here; PropertyValueType.simple, which
                // VirtualProperties uses, yields object.
                default: return typeof(object);
            }
        }
    }
}
