/*
 * Exception whose message is the object's OutToString text followed by the given message.
 */
using System;
using Grid;
using TalriVex.Internal;

namespace TalriVex.Internal
{
    public class TLException : Exception
    {
        public TLException(string _message, IObject obj)
            : base(OutToString.Object(obj) + _message)
        { }
    }
}
