/*
 * An exception type that carries no data beyond its parameterless construction.
 */
using System;

namespace VELRENIA.Utils
{
    public class CancelWaitException : Exception
    {
        public CancelWaitException()
        {
        }
    }
}
