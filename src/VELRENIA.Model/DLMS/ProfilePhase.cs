/*
 * Serializable phase selector for profiles: All (0) is described as the sum, and A to C take 1 to
 * 3.
 */
using System;
using System.ComponentModel;

namespace VELRENIA.Model.DLMS
{
    [Serializable]
    public enum ProfilePhase
    {
        [Description("Сумма")]
        All = 0,
        [Description("Фаза A")]
        A   = 1,
        [Description("Фаза B")]
        B   = 2,
        [Description("Фаза C")]
        C   = 3
    }
}
