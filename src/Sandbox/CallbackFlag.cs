/*
 * Decodes a bit-field of callback flags, with one static test per named bit. Each test masks the
 * given word with its constant and reports true when that bit is set, whatever the other bits are.
 * For example, flags 18 (16 + 2) make Value and Quality true and every other test false.
 */
using System;

namespace Sandbox
{
    public static class CallbackFlag
    {
        /// <summary>
        /// The constants are single bits (1, 2, 4, 8, 16, 32, 128), so the tests are independent
        /// and can be combined freely.
        /// </summary>
        const UInt32 cCallback = 1;
        const UInt32 cValue = 2;

        public static Boolean Callback(UInt32 Flag)
        {
            return (Flag & cCallback) != 0;
        }

        public static Boolean Value(UInt32 Flag)
        {
            return (Flag & cValue) != 0;
        }

        const UInt32 cUpdated = 4;

        public static Boolean Updated(UInt32 Flag)
        {
            return (Flag & cUpdated) != 0;
        }

        const UInt32 cSave = 8;

        public static Boolean Save(UInt32 Flag)
        {
            return (Flag & cSave) != 0;
        }

        const UInt32 cQuality = 16;

        public static Boolean Quality(UInt32 Flag)
        {
            return (Flag & cQuality) != 0;
        }

        const UInt32 cTimestamp = 32;

        public static Boolean Timestamp(UInt32 Flag)
        {
            return (Flag & cTimestamp) != 0;
        }

        /// <summary>
        /// No constant here uses the value 64, so none of these helpers checks that bit.
        /// </summary>
        const UInt32 cChangeOnly = 128;

        public static Boolean ChangeOnly(UInt32 Flag)
        {
            return (Flag & cChangeOnly) != 0;
        }
    }
}
