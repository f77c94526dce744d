/*
 * Read-only record of one property update that refers to the property object itself rather than an
 * integer ID. Every value is passed to the constructor, and the getters hand back those stored
 * values.
 */
using System;
using OPCBase;

namespace Sandbox
{
    public class CallbackDataEx
    {
        /// <summary>
        /// Each backing field is written only in the constructor, since no property here has a
        /// setter.
        /// </summary>
        private IProperty FProperty;

        public IProperty Property
        {
            get { return FProperty; }
        }

        private UInt32 FFlags;

        public UInt32 Flags
        {
            get { return FFlags; }
        }

        private UInt32 FHandle;

        public UInt32 Handle
        {
            get { return FHandle; }
        }

        private Int16 FQuality;

        public Int16 Quality
        {
            get { return FQuality; }
        }

        private DateTime FTimestamp;

        public DateTime Timestamp
        {
            get { return FTimestamp; }
        }

        private Object FValue;

        public Object Value
        {
            get { return FValue; }
        }

        /// <summary>
        /// Arguments are stored as given with no checks, so a null property or value stays null.
        /// </summary>
        public CallbackDataEx(IProperty property, UInt32 flags, UInt32 handle, Int16 quality, DateTime timestamp, Object value)
        {
            FProperty = property;
            FFlags = flags;
            FHandle = handle;
            FQuality = quality;
            FTimestamp = timestamp;
            FValue = value;
        }
    }
}
