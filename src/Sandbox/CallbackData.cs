/*
 * Mutable record of one property update, holding an integer property ID, flag bits, handle,
 * quality, timestamp and value, all settable after construction.
 */
using System;

namespace Sandbox
{
        public class CallbackData
        {
           public int PropertyID { get; set; }
           public UInt32 Flags { get; set; }
           public UInt32 Handle { get; set; }
           public Int16 Quality { get; set; }
           public DateTime Timestamp { get; set; }
           public Object Value { get; set; }
        }
}
