/*
 * Serializable list of phase switching scripts, numbered 0 to 20, whose Russian descriptions name
 * the phases switched off and on. NoneScript is 0. Values 1 to 8 switch all three phases or a
 * single phase, with odd values switching off and even values switching on.
 */
using System;
using System.ComponentModel;

namespace VELRENIA.Model
{
    [Serializable]
    public enum ScriptSelectorTypes
    {
        [Description("Нет")]
        NoneScript                          = 0,
        [Description("Откл. фаз ABC")]
        PowerOffPhasesABC                   = 1,
        [Description("Вкл. фаз ABC")]
        PowerOnPhasesABC                    = 2,
        [Description("Откл. фазы A")]
        PowerOffPhaseA                      = 3,
        [Description("Вкл. фазы A")]
        PowerOnPhaseA                       = 4,
        [Description("Откл. фазы B")]
        PowerOffPhaseB                      = 5,
        [Description("Вкл. фазы B")]
        PowerOnPhaseB                       = 6,
        [Description("Откл. фазы C")]
        PowerOffPhaseC                      = 7,
        [Description("Вкл. фазы C")]
        PowerOnPhaseC                       = 8,
        /// <summary>
        /// Values 9 to 14 switch all phases one way and one phase the other: 9 to 11 turn ABC off
        /// with A, B or C on, and 12 to 14 do the reverse.
        /// </summary>
        [Description("Откл. ABC, Вкл. A")]
        PowerOffPhasesABC_PowerOnPhaseA     = 9,
        [Description("Откл. ABC, Вкл. B")]
        PowerOffPhasesABC_PowerOnPhaseB     = 10,
        [Description("Откл. ABC, Вкл. C")]
        PowerOffPhasesABC_PowerOnPhaseC     = 11,
        [Description("Вкл. ABC, Откл. A")]
        PowerOnPhasesABC_PowerOffPhaseA     = 12,
        [Description("Вкл. ABC, Откл. B")]
        PowerOnPhasesABC_PowerOffPhaseB     = 13,
        [Description("Вкл. ABC, Откл. C")]
        PowerOnPhasesABC_PowerOffPhaseC     = 14,
        /// <summary>
        /// Values 15 to 20 do the same with pairs: 15 to 17 turn ABC off with AB, AC or BC on, and
        /// 18 to 20 turn ABC on with that pair off.
        /// </summary>
        [Description("Откл. ABC, Вкл. AB")]
        PowerOffPhasesABC_PowerOnPhaseAB    = 15,
        [Description("Откл. ABC, Вкл. AC")]
        PowerOffPhasesABC_PowerOnPhaseAC    = 16,
        [Description("Откл. ABC, Вкл. BC")]
        PowerOffPhasesABC_PowerOnPhaseBC    = 17,
        [Description("Вкл. ABC, Откл. AB")]
        PowerOnPhasesABC_PowerOffPhaseAB    = 18,
        [Description("Вкл. ABC, Откл. AC")]
        PowerOnPhasesABC_PowerOffPhaseAC    = 19,
        [Description("Вкл. ABC, Откл. BC")]
        PowerOnPhasesABC_PowerOffPhaseBC    = 20,
    }
}
