/*
 * Two reconnect choices, Reconnect (0) and ReadyForReconnect (1), with short display texts.
 */
using System.ComponentModel;

namespace VELRENIA.Model.DLMS
{
    public enum ReconnectMode
    {
        [Description("Включить")]
        Reconnect           = 0,
        [Description("Разблок.")]
        ReadyForReconnect   = 1,
    }
}
