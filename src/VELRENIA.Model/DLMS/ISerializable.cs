/*
 * Contract for values that report a DLMS data type and convert to and from bytes.
 */
using GuruxDLMS2;

namespace VELRENIA.Model.DLMS
{
    public interface ISerializable
    {
        DLMS_DATA_TYPE  DataType    { get; }

        byte[]          Serialize   ();
        long            Deserialize (byte[] buffer, long offset);
    }
}
