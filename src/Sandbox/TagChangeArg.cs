/*
 * Event arguments for a tag change: the OPC base object, its sandbox wrapper and the
 * CallbackDataEx entries. All three are fixed at construction and exposed read-only.
 */
using System;
using System.Collections.Generic;
using OPCBase;
using OPCSandboxLib;
using Thread.Utils;

namespace Sandbox
{
    public class TagChangeArg : EventArgs
    {
        Object FSandboxObject;
        IObject FObject;
        IEnumerable<CallbackDataEx> FData;

        public IObject Object
        {
            get
            {
                return FObject;
            }
        }

        public Object SandboxObject
        {
            get
            {
                return FSandboxObject;
            }
        }

        public IEnumerable<CallbackDataEx> Data
        {
            get
            {
                return FData;
            }
        }

        /// <summary>
        /// None of the arguments is checked, so any of them may be null, and the properties return
        /// each one exactly as given.
        /// </summary>
        public TagChangeArg( IObject @object, Object sandboxObject, IEnumerable<CallbackDataEx> data)
        {
            FObject = @object;
            FSandboxObject = sandboxObject;
            FData = data;
        }
    }
   
}
