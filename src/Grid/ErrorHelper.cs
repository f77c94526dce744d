using System;

namespace Grid
{
    /// <summary>
    /// Text of an exception for a log line.
    /// </summary>
    public static class ErrorHelper
    {
        /// <summary>The exception with its type, message, stack and inner exceptions; "" for null.</summary>
        public static string ExceptionAsText(Exception exception)
        {
            return exception == null ? "" : exception.ToString();
        }
    }
}
