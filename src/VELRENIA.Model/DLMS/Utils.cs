/*
 * Collects small DLMS helpers: hex display of byte arrays, parsing of a CID/LN/Att address string,
 * mapping of integer DLMS types to .NET types, and display names for physical units.
 */
using System;
using System.Text.RegularExpressions;
using GuruxDLMS2;

namespace VELRENIA.Model.DLMS
{
    public static class Utils
    {
        public static readonly byte[] EmptyArray = new byte[0];

        public static string ByteArrayToHexString(this byte[] bytes)
        {
            // BitConverter gives "0A-FF-01", which is shown as "0A FF 01", and an empty array
            // gives an empty string.
            return BitConverter.ToString(bytes).Replace("-", " ");
        }

        /// <summary>
        /// Both numbers may have several digits and the attribute number may be negative;
        /// LN takes everything between "LN=" and ";Att=". On no match the ref
        /// arguments are left as they were.
        /// </summary>
        public static bool DisassembleDLMSSpec(string dlmsSpec, ref ushort cid, ref string ln, ref sbyte att)
        {
            // The pattern is not anchored and ignores case, so text around the match is allowed:
            // "cid=3;LN=1.0.1.8.0.255;Att=2" yields 3, the LN text and 2.
            var match = Regex.Match(dlmsSpec, @"CID=(\d+);LN=(.*);Att=(-?\d+)", RegexOptions.IgnoreCase);
            if (!match.Success)
                return false;
            // Out-of-range numbers throw OverflowException instead of returning false. An
            // attribute outside -128..127 throws only after cid and ln have already been set.
            cid = Convert.ToUInt16(match.Groups[1].Value);
            ln = match.Groups[2].Value;
            att = Convert.ToSByte(match.Groups[3].Value);
            return true;
        }

        /// <summary>
        /// Returns null for any non-integer type, so callers converting values must pass one of
        /// these eight.
        /// </summary>
        public static Type GetType(DLMS_DATA_TYPE type)
        {
            switch (type)
            {
                case DLMS_DATA_TYPE.INT8: return typeof(sbyte);
                case DLMS_DATA_TYPE.INT16: return typeof(Int16);
                case DLMS_DATA_TYPE.INT32: return typeof(Int32);
                case DLMS_DATA_TYPE.INT64: return typeof(Int64);
                case DLMS_DATA_TYPE.UINT8: return typeof(byte);
                case DLMS_DATA_TYPE.UINT16: return typeof(UInt16);
                case DLMS_DATA_TYPE.UINT32: return typeof(UInt32);
                case DLMS_DATA_TYPE.UINT64: return typeof(UInt64);
                default: return null;
            }
        }

        /// <summary>
        /// Gives Russian abbreviations for the listed units, an empty string for NONE and NO_UNIT,
        /// and the enum member name for every other unit.
        /// </summary>
        public static string Name(this DLMS_PHYSICAL_UNIT unit)
        {
            // http://www.dlms.com/documentation/cosemunitstable/index.html
            switch (unit)
            {
                case DLMS_PHYSICAL_UNIT.NONE:
                case DLMS_PHYSICAL_UNIT.NO_UNIT:
                    return string.Empty;
                case DLMS_PHYSICAL_UNIT.SEC:
                    return "с"; // Seconds s
                case DLMS_PHYSICAL_UNIT.DEGREE_C:
                    return "°С"; // Grad Celsius    °C
                case DLMS_PHYSICAL_UNIT.MASS_KG:
                    return "кг"; // Kilogram kg
                case DLMS_PHYSICAL_UNIT.CURRENT_A:
                    return "А"; // Ampere A
                case DLMS_PHYSICAL_UNIT.FREQUENCY_HZ:
                    return "Гц"; // Hertz Hz
                case DLMS_PHYSICAL_UNIT.VOLTAGE_V:
                    return "В"; // Volt V
                case DLMS_PHYSICAL_UNIT.REACTIVE_POWER_VAR:
                    return "вар"; // Var var
                case DLMS_PHYSICAL_UNIT.REACTIVE_ENERGY_VARH:
                    return "вар*ч"; // Var-hour varh
                case DLMS_PHYSICAL_UNIT.ACTIVE_POWER_W:
                    return "Вт"; // Watt W
                case DLMS_PHYSICAL_UNIT.ACTIVE_ENERGY_WH:
                    return "Вт*ч"; // Watt-hour Wh
                case DLMS_PHYSICAL_UNIT.MAGN_FIELD_STRENGTH_AM:
                    return "А/м"; // Ampere per metre A/m
                default:
                    return unit.ToString();
            }
        }
    }
}
