/*
 * Event argument for one self-diagnostic report, holding a code, module name, message text and
 * related object. The constructor sets each of them once, and they are read-only afterwards.
 */
using System;
using OPCBase;

namespace Sandbox
{
    public class DiagnosticEventArgs : EventArgs
    {
        public DiagnosticEventArgs(SelfDiagnosticCode code, string module, string message, IObject @object)
        {
            Code = code;
            Module = module;
            Message = message;
            Object = @object;
        }

        public SelfDiagnosticCode Code { get; }

        public string Module { get; }

        public string Message { get; }

        public IObject Object { get; }
    }
}
