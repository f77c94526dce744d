/*
 * Second profile kind set: Graph (0) for readings, Event (1) for events.
 */
using System;
using System.ComponentModel;

namespace VELRENIA.Model.DLMS
{
    [Serializable]
    public enum ProfileTypesEx
    {
        [Description("Профиль показаний")]
        Graph   = 0, 
        [Description("Профиль событий")]
        Event   = 1,
    }
}
