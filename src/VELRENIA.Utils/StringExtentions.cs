/*
 * Parses timestamp strings in fixed invariant-culture formats.
 */
using System;
using System.Linq;
using System.Globalization;

namespace VELRENIA.Utils
{
    public static class StringExtentions
    {
        /// <summary>
        /// FFF allows zero to three fraction digits and is followed by a UTC offset. ParseFormat2
        /// needs exactly three digits and has no offset.
        /// </summary>
        public const string ParseFormat = "MM/dd/yyyy HH:mm:ss.FFF zzz";
        public const string ParseFormat2 = "MM/dd/yyyy HH:mm:ss.fff";

        public static bool TryToDateTimeOffsetWithDstFlag(this string input, out DateTimeOffset dateTimeOffset, out bool Dst)
        {
            Dst = input.Contains("DST");

            string res = input;

            // Whitespace is trimmed only when a DST marker is removed. Otherwise any surrounding
            // spaces make the parse fail, because DateTimeStyles.None is used.
            if (Dst)
            {
                res = input.Replace("DST", "").Trim();
            }

            return DateTimeOffset.TryParseExact(res, new[] { ParseFormat, ParseFormat2 }, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTimeOffset);
        }

        public static bool TryToDateTime(this string input, out DateTime dateTime)
        {
            var splitted = input.Split(' ');

            // Only the first two space-separated tokens, date and time, are used. Any trailing
            // offset or marker is ignored, and the result is taken as local time.
            return DateTime.TryParseExact(string.Format("{0} {1}", splitted[0], splitted[1]), ParseFormat2, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out dateTime);
        }
    }
}
