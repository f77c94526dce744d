/*
 * COM enum of status codes for an object command's outcome, identified by its own GUID and the
 * library scope, with values 0 through 5.
 */
namespace OPCSandboxLib
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("269D5DB6-7BC3-4F6F-BFD0-4A56118339B0")]
    [TypeIdentifier("06d86d7b-dba9-49d6-97e9-6783c5839630", "OPCSandboxLib.ObjectCommandResult")]
    public enum ObjectCommandResult
    {
        ocrSuccessed = 0,
        ocrFailed = 1,
        ocrCanceled = 2,
        ocrUnsupported = 3,
        ocrQueued = 4,
        ocrProcessing = 5
    }
}
