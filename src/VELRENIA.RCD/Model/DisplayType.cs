using System;
using System.ComponentModel;

namespace VELRENIA.RCD.Model
{
    /// <summary>
    /// Тип дисплея для индикации
    /// </summary>
    [Serializable]
    public enum DisplayType
    {
        /// <summary>
        /// Нет дисплея
        /// </summary>
        [Description("None")]
        None = 0x00,

        /// <summary>
        /// Общий (Тройка)
        /// </summary>
        [Description("ABC")]
        dtGeneral = 0x01,

        /// <summary>
        /// А
        /// </summary>
        [Description("A")]
        dtA = 0x02,
        /// <summary>
        /// В
        /// </summary>
        [Description("B")]
        dtB= 0x3,
        /// <summary>
        /// С
        /// </summary>
        [Description("C")]
        dtC= 0x04
    }
}
