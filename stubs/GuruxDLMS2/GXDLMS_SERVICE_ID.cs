// Stand-in for the GXDLMS_SERVICE_ID enum of GuruxDLMS2 (outside library, no registry serves it):
// the script-table service id; 009 names no member, it only casts the byte to and from it.
namespace GuruxDLMS2
{
    public enum GXDLMS_SERVICE_ID : byte
    {
    }
}
