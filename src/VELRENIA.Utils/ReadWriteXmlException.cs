/*
 * Exception that carries only a message, with no inner exception.
 */
using System;

namespace VELRENIA.Utils
{
    public class ReadWriteXmlException : Exception
    {
        public ReadWriteXmlException(string message) : base(message) { }
    }
}
