/*
 * The reply wait throws this when its cancel callback returns true, so a user cancel is not
 * mistaken for a timeout.
 */
using System;

namespace RCD.Model
{
    public class CancelWaitException : Exception
    {
        public CancelWaitException() { }
    }
}
