using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace RCD.Model
{
    #region Enums

    #region CounterType

    /// <summary>
    /// Поддерживаемые модели счётчиков. Другие счётчики поддерживают только тело кадра.
    /// Например МИР С-05 поддерживает как тело длинного кадра, так и кадра с поддержкой
    /// НПА 81 для ПРЭМ
    /// </summary>
    [Serializable]
    public enum CounterType
    {
        /// <summary>
        /// Неопознаный
        /// </summary>
        [Description("Неизвестное устройство")]
        Unknown = 0,

        /// <summary>
        /// МИР С-04
        /// </summary>
        [Description("МИР С-04")]
        ctS04 = 4,

        /// <summary>
        /// МИР С-05
        /// </summary>
        [Description("МИР С-05")]
        ctS05 = 5,

        /// <summary>
        /// МИР С-07
        /// </summary>
        [Description("МИР С-07")]
        ctS07 = 7,
    }

    #endregion

    #region BaudRates
    /// <summary>
    /// The numeric value of each member equals its speed in bits per second, so a cast gives the
    /// rate directly.
    /// </summary>
    [Serializable]
	public enum BaudRates 
    {
		[Description("300")]
		br300 = 300,

		[Description("600")]
		br600 = 600,

		[Description("1200")]
		br1200 = 1200,

		[Description("2400")]
		br2400 = 2400,

		[Description("4800")]
		br4800 = 4800,

		[Description("9600")]
		br9600 = 9600,

		[Description("19200")]
		br19200 = 19200,

		[Description("38400")]
		br38400 = 38400,

		[Description("57600")]
		br57600 = 57600,

		[Description("115200")]
		br115200 = 115200,
    }

    #endregion

    #endregion
}
