/*
 * Serializable profile kinds where value 1 is skipped: Graph is 0, Day 2 and Month 3.
 */
using System;
using System.ComponentModel;

namespace VELRENIA.Model.DLMS
{
    [Serializable]
    public enum ProfileType
    {
        [Description("Профиль 1")]
        Graph = 0,
        [Description("Cуточный")]
        Day = 2,
        [Description("Месячный")]
        Month = 3,
    }
}
