using System;
using System.ComponentModel;

namespace UpdateManager.Core
{
    /// <summary>
    /// Перечисление типов устройств. Значения хранят коды устройств.
    /// </summary>
    [Serializable]
    public enum DeviceTypes
    {
        /// <summary>Неизвестное Устройство. Код 0x0</summary>
        [Description("Неизвестное Устройство")]
        DtUnknownDevice = 0,

        /// <summary>Коммуникатор МИР МК-01. Код 500028 (0x7A13C)</summary>
        [Description("МИР МК-01")]
        DtCommunicate = 500028,
        /// <summary>Тепловычислитель МИР C-04 Код 500006 (0x7A126)</summary>
        [Description("МИР С-04")]
        DtValneviaC04 = 500006,
        /// <summary>Тепловычислитель МИР C-05 Код 500156 (0x7A1BC)</summary>
        [Description("МИР С-05")]
        DtValneviaC05 = 500156,
        /// <summary>Счетчик электроэнергии трехфазный МИР C-07 Код 500221 (0x7A1FD)</summary>
        [Description("МИР С-07")]
        DtValneviaC07 = 500221,

        /// <summary>Модуль RS485-RF МИР МД-02 Код 5 (0x5)</summary>
        [Description("Модуль RF")]
        DtModuleRF = 5,

        /// <summary>Модуль RS485-Power Line МИР МД-03 Код 6 (0x6)</summary>
        [Description("Модуль PLC")]
        DtModulePLC = 6,

        /// <summary>Модуль RS485-ZigBee МИР МД-05 Код 7 (0x7)</summary>
        [Description("Модуль ZigBee")]
        DtModuleZigBee = 7,
    }
}
