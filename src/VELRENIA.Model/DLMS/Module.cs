/*
 * Device module kinds with display descriptions. None (0) has no description, while Main, ZigBee,
 * PLC, GSM and RF take 1 to 5.
 */
using System.ComponentModel;

namespace VELRENIA.Model.DLMS
{
    public enum Module
    {
        None    = 0,
        [Description(@"Устройство")]
        Main    = 1,
        [Description(@"Модуль ZigBee")]
        ZigBee  = 2,
        [Description(@"Модуль PLC")]
        PLC     = 3,
        [Description(@"Модуль GSM")]
        GSM     = 4,
        [Description(@"Модуль RF")]
        RF      = 5,
    }
}
