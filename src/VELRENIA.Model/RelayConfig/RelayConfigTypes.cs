using System.ComponentModel;

namespace VELRENIA.Model.RelayConfig
{
    /// <summary>
    /// Типы конфигураций реле
    /// </summary>
    public enum RelayConfigTypes
    {
        /// <summary>
        /// Значение, отображаемое при невозможности определить тип конфигурации
        /// </summary>
        [Description("Отключено")]
        Disabled = 0,

        /// <summary>
        /// Для РРЭ
        /// </summary>
        [Description("РРЭ")]
        ForRRE = 1,

        /// <summary>
        /// Для точек питания
        /// </summary>
        [Description("Питающий пункт")]
        ForPP = 2,

        /// <summary>
        /// Произвольная конфигурация реле
        /// </summary>
        [Description("Произвольная")]
        Custom = 4
    }
}
