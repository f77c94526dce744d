/*
 * COM enum naming a message system for an object, with values 0 through 3; omsNone is 0.
 */
namespace OPCSandboxLib
{
    using System.Runtime.InteropServices;

    [Guid("FF7D6D4B-C633-43D3-B8E1-5C1A4AA6386D")]
    [TypeIdentifier("06d86d7b-dba9-49d6-97e9-6783c5839630", "OPCSandboxLib.ObjectMsgSystem")]
    public enum ObjectMsgSystem
    {
        omsNone = 0,
        omsUnknown = 1,
        omsCmdKpInOut = 2,
        omsCmdChInOut = 3
    }
}
