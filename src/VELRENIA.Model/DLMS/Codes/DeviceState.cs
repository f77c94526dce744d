/*
 * Address strings for device state values, all attribute 2 of class 1 objects. RestartMtd sits at
 * 1.0.128.50.0.255, next to Energy's ResetEnergyIndicationMtd at group five 1.
 */
namespace VELRENIA.Model.DLMS.Codes
{
    public static class DeviceState
    {
        public const string WorkingTimeSec          = "CID=1;LN=0.0.96.8.0.255;Att=2";
        public const string TimeFromResetIndication = "CID=1;LN=0.0.96.8.129.255;Att=2";
        public const string StatusRegister          = "CID=1;LN=1.0.96.243.0.255;Att=2";
        public const string HardwareExcRegister     = "CID=1;LN=1.0.96.244.0.255;Att=2";
        public const string RestartMtd              = "CID=1;LN=1.0.128.50.0.255;Att=2";
    }
}
