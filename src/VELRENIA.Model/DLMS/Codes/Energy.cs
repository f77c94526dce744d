/*
 * Address strings for energy totals, all attribute 2 of class 3 objects except the final reset
 * entry. The logical names follow one grid, where group three picks the quantity and phase and
 * group five picks the tariff. PE uses group three 1, PI 2, QE 3 and QI 4. Phases A, B and C add
 * 20, 40 and 60, so PE phase B is 41 and QI phase C is 64.
 */
namespace VELRENIA.Model.DLMS.Codes
{
    public static class Energy
    {
        public const string PE      = "CID=3;LN=1.0.1.8.0.255;Att=2";
        public const string PE1     = "CID=3;LN=1.0.1.8.1.255;Att=2";
        public const string PE2     = "CID=3;LN=1.0.1.8.2.255;Att=2";
        public const string PE3     = "CID=3;LN=1.0.1.8.3.255;Att=2";
        public const string PE4     = "CID=3;LN=1.0.1.8.4.255;Att=2";
        /// <summary>
        /// Group five is 0 for the phase total and 1 to 4 for the entries suffixed 1 to 4, the same
        /// layout as PE to PE4 above.
        /// </summary>
        public const string PEPhaseA= "CID=3;LN=1.0.21.8.0.255;Att=2";
        public const string PEPhaseA1="CID=3;LN=1.0.21.8.1.255;Att=2";
        public const string PEPhaseA2="CID=3;LN=1.0.21.8.2.255;Att=2";
        public const string PEPhaseA3="CID=3;LN=1.0.21.8.3.255;Att=2";
        public const string PEPhaseA4="CID=3;LN=1.0.21.8.4.255;Att=2";
        public const string PEPhaseB= "CID=3;LN=1.0.41.8.0.255;Att=2";
        public const string PEPhaseB1="CID=3;LN=1.0.41.8.1.255;Att=2";
        public const string PEPhaseB2="CID=3;LN=1.0.41.8.2.255;Att=2";
        public const string PEPhaseB3="CID=3;LN=1.0.41.8.3.255;Att=2";
        public const string PEPhaseB4="CID=3;LN=1.0.41.8.4.255;Att=2";
        public const string PEPhaseC= "CID=3;LN=1.0.61.8.0.255;Att=2";
        public const string PEPhaseC1="CID=3;LN=1.0.61.8.1.255;Att=2";
        public const string PEPhaseC2="CID=3;LN=1.0.61.8.2.255;Att=2";
        public const string PEPhaseC3="CID=3;LN=1.0.61.8.3.255;Att=2";
        public const string PEPhaseC4="CID=3;LN=1.0.61.8.4.255;Att=2";
        /// <summary>
        /// PI repeats the PE layout with group three one higher: 2, 22, 42 and 62.
        /// </summary>
        public const string PI      = "CID=3;LN=1.0.2.8.0.255;Att=2";
        public const string PI1     = "CID=3;LN=1.0.2.8.1.255;Att=2";
        public const string PI2     = "CID=3;LN=1.0.2.8.2.255;Att=2";
        public const string PI3     = "CID=3;LN=1.0.2.8.3.255;Att=2";
        public const string PI4     = "CID=3;LN=1.0.2.8.4.255;Att=2";
        public const string PIPhaseA= "CID=3;LN=1.0.22.8.0.255;Att=2";
        public const string PIPhaseA1="CID=3;LN=1.0.22.8.1.255;Att=2";
        public const string PIPhaseA2="CID=3;LN=1.0.22.8.2.255;Att=2";
        public const string PIPhaseA3="CID=3;LN=1.0.22.8.3.255;Att=2";
        public const string PIPhaseA4="CID=3;LN=1.0.22.8.4.255;Att=2";
        public const string PIPhaseB= "CID=3;LN=1.0.42.8.0.255;Att=2";
        public const string PIPhaseB1="CID=3;LN=1.0.42.8.1.255;Att=2";
        public const string PIPhaseB2="CID=3;LN=1.0.42.8.2.255;Att=2";
        public const string PIPhaseB3="CID=3;LN=1.0.42.8.3.255;Att=2";
        public const string PIPhaseB4="CID=3;LN=1.0.42.8.4.255;Att=2";
        public const string PIPhaseC= "CID=3;LN=1.0.62.8.0.255;Att=2";
        public const string PIPhaseC1="CID=3;LN=1.0.62.8.1.255;Att=2";
        public const string PIPhaseC2="CID=3;LN=1.0.62.8.2.255;Att=2";
        public const string PIPhaseC3="CID=3;LN=1.0.62.8.3.255;Att=2";
        public const string PIPhaseC4="CID=3;LN=1.0.62.8.4.255;Att=2";
        /// <summary>
        /// QE and QI have only total and per-phase entries, so group five is always 0.
        /// </summary>
        public const string QE      = "CID=3;LN=1.0.3.8.0.255;Att=2";
        public const string QEPhaseA= "CID=3;LN=1.0.23.8.0.255;Att=2";
        public const string QEPhaseB= "CID=3;LN=1.0.43.8.0.255;Att=2";
        public const string QEPhaseC= "CID=3;LN=1.0.63.8.0.255;Att=2";
        public const string QI      = "CID=3;LN=1.0.4.8.0.255;Att=2";
        public const string QIPhaseA= "CID=3;LN=1.0.24.8.0.255;Att=2";
        public const string QIPhaseB= "CID=3;LN=1.0.44.8.0.255;Att=2";
        public const string QIPhaseC= "CID=3;LN=1.0.64.8.0.255;Att=2";
        /// <summary>
        /// Unlike the rest, this is attribute 2 of a class 1 object at 1.0.128.50.1.255.
        /// </summary>
        public const string ResetEnergyIndicationMtd = "CID=1;LN=1.0.128.50.1.255;Att=2";
    }
}
