/*
 * Bare logical names, without class id or attribute, for objects looked up by name alone. Many
 * repeat the logical-name part of the address strings in Energy and DeviceSettings. For example,
 * PE here is 1.0.1.8.0.255, the same as inside Energy.PE. Energy entries are named by quantity,
 * tariff T1 to T4 and phase PA, PB or PC.
 */
namespace VELRENIA.Model.DLMS.Codes
{
    public static class LogicalNames
    {
        /// <summary>
        /// Same logical name as the Clock addresses.
        /// </summary>
        public const string Time                 = "0.0.1.0.0.255";
        /// <summary>
        /// EventRegister, EventMonitoring and CutFlags share 1.0.96.x.0.255 with group four set to
        /// 241, 242 and 240. DeviceState's StatusRegister and HardwareExcRegister take 243 and 244.
        /// </summary>
        public const string EventRegister        = "1.0.96.241.0.255";
        public const string EventMonitoring      = "1.0.96.242.0.255";
        public const string EventConfig          = "0.0.21.0.128.255";
        public const string CutFlags             = "1.0.96.240.0.255";
        /// <summary>
        /// Id matches the logical name inside DeviceSettings.SerialNumber.
        /// </summary>
        public const string Id                   = "0.0.96.1.0.255";
        /// <summary>
        /// Each quantity lists its total first, then each tariff. For example, PE_T2_PB is
        /// 1.0.41.8.2.255: group three 41 is phase B of PE and group five 2 is the tariff, the same
        /// grid as Energy.
        /// </summary>
        public const string PE                   = "1.0.1.8.0.255";
        public const string PE_PA                = "1.0.21.8.0.255";
        public const string PE_PB                = "1.0.41.8.0.255";
        public const string PE_PC                = "1.0.61.8.0.255";
        public const string PE_T1                = "1.0.1.8.1.255";
        public const string PE_T1_PA             = "1.0.21.8.1.255";
        public const string PE_T1_PB             = "1.0.41.8.1.255";
        public const string PE_T1_PC             = "1.0.61.8.1.255";
        public const string PE_T2                = "1.0.1.8.2.255";
        public const string PE_T2_PA             = "1.0.21.8.2.255";
        public const string PE_T2_PB             = "1.0.41.8.2.255";
        public const string PE_T2_PC             = "1.0.61.8.2.255";
        public const string PE_T3                = "1.0.1.8.3.255";
        public const string PE_T3_PA             = "1.0.21.8.3.255";
        public const string PE_T3_PB             = "1.0.41.8.3.255";
        public const string PE_T3_PC             = "1.0.61.8.3.255";
        public const string PE_T4                = "1.0.1.8.4.255";
        public const string PE_T4_PA             = "1.0.21.8.4.255";
        public const string PE_T4_PB             = "1.0.41.8.4.255";
        public const string PE_T4_PC             = "1.0.61.8.4.255";
        public const string PI                   = "1.0.2.8.0.255";
        public const string PI_PA                = "1.0.22.8.0.255";
        public const string PI_PB                = "1.0.42.8.0.255";
        public const string PI_PC                = "1.0.62.8.0.255";
        public const string PI_T1                = "1.0.2.8.1.255";
        public const string PI_T1_PA             = "1.0.22.8.1.255";
        public const string PI_T1_PB             = "1.0.42.8.1.255";
        public const string PI_T1_PC             = "1.0.62.8.1.255";
        public const string PI_T2                = "1.0.2.8.2.255";
        public const string PI_T2_PA             = "1.0.22.8.2.255";
        public const string PI_T2_PB             = "1.0.42.8.2.255";
        public const string PI_T2_PC             = "1.0.62.8.2.255";
        public const string PI_T3                = "1.0.2.8.3.255";
        public const string PI_T3_PA             = "1.0.22.8.3.255";
        public const string PI_T3_PB             = "1.0.42.8.3.255";
        public const string PI_T3_PC             = "1.0.62.8.3.255";
        public const string PI_T4                = "1.0.2.8.4.255";
        public const string PI_T4_PA             = "1.0.22.8.4.255";
        public const string PI_T4_PB             = "1.0.42.8.4.255";
        public const string PI_T4_PC             = "1.0.62.8.4.255";
        /// <summary>
        /// QE and QI have no tariff entries, only the total and the three phases.
        /// </summary>
        public const string QE                   = "1.0.3.8.0.255";
        public const string QE_PA                = "1.0.23.8.0.255";
        public const string QE_PB                = "1.0.43.8.0.255";
        public const string QE_PC                = "1.0.63.8.0.255";
        public const string QI                   = "1.0.4.8.0.255";
        public const string QI_PA                = "1.0.24.8.0.255";
        public const string QI_PB                = "1.0.44.8.0.255";
        public const string QI_PC                = "1.0.64.8.0.255";
        /// <summary>
        /// Ua, Ub and Uc use group three 32, 52 and 72, twenty apart like the energy phases, with
        /// group four 5.
        /// </summary>
        public const string Ua                   = "1.0.32.5.0.255";
        public const string Ub                   = "1.0.52.5.0.255";
        public const string Uc                   = "1.0.72.5.0.255";
        /// <summary>
        /// Same logical name as the Ethernet addresses.
        /// </summary>
        public const string EthernetConfigData   = "0.0.128.6.0.255";
        /// <summary>
        /// NodeId through ConnectionStatus fill 0.0.128.0.x.255 with group five 5 to 9.
        /// </summary>
        public const string NodeId               = "0.0.128.0.5.255";
        public const string ParentNodeId         = "0.0.128.0.6.255";
        public const string DeviceAddress        = "0.0.128.0.7.255";
        public const string DeviceSerialNumber   = "0.0.128.0.8.255";
        public const string ConnectionStatus     = "0.0.128.0.9.255";
        /// <summary>
        /// The four logs use 0.0.21.0.x.255 with group five 140 to 143, beside EventConfig at 128
        /// and the DeviceSettings display loops at 1 to 8.
        /// </summary>
        public const string ProlongedChangesLog  = "0.0.21.0.140.255";
        public const string RandomEventsLog      = "0.0.21.0.141.255";
        public const string ProlongedChangesStatisticLog = "0.0.21.0.142.255";
        public const string RandomEventsStatisticLog = "0.0.21.0.143.255";
    }
}
