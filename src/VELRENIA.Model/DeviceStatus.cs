using VELRENIA.Utils;

namespace VELRENIA.Model
{
    /// <summary>
    /// Values are numbered from 1; there is no zero member.
    /// </summary>
    public enum DeviceStatus
    {
        WrongPhaseOrdering = 1    //порядок фаз неправильный
    }
}
