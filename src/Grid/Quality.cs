using System;

namespace Grid
{
    /// <summary>
    /// Качество значения
    /// </summary>
    [Serializable]
    public enum Quality : short
    {
        /// <summary>
        /// Все хорошо
        /// </summary>
        Good = 192,//( 128 | 64 ),
        GOOD = Good,
        /// <summary>
        /// Все плохо
        /// </summary>
        Bad = 0,	//always value 0
        /// <summary>
        /// Значение не определено
        /// </summary>
        Uncertain = 64,	//always value 64
        /// <summary>
        /// Маска использования
        /// </summary>
        Mask = 192,// ( 128 | 64 ),
        /// <summary>
        /// Ошибка конфигурации (неисправность хост-сервера)
        /// </summary>
        ConfigError = 4,
        /// <summary>
        /// Устройство отсоединено или Hang
        /// </summary>
        NotConnected = 8,
        /// <summary>
        /// Устройство неисправно (аппаратная часть)
        /// </summary>
        DeviceFailure = 12,
        /// <summary>
        /// Неисправен датчик
        /// </summary>
        SensorFailure = 16,
        /// <summary>
        /// Диапазон датчика опущен
        /// </summary>
        SensorFailureLow = SensorFailure | 1,
        /// <summary>
        /// Диапазон датчика поднят
        /// </summary>
        SensorFailureHigh = SensorFailure | 2,
        /// <summary>
        /// Связь с устройством нарушена, показана последнее успешное считанное значение
        /// </summary>
        LastKnown = 20,//( 16 | 4 ),
        /// <summary>
        /// Слишком много неудачных обращений к устройству (интерфейс недоступен)
        /// </summary>
        CommFailure = 24,//( 16 | 8 ),
        /// <summary>
        /// Отменена секция элемента
        /// </summary>
        OutOfService = 28,// 	( 16 | 8 | 4 ),
        /// <summary>
        /// Нет актуальных данных из-за устареваниия, потеря синхроимпульсов устр-ва и с-ти
        /// </summary>
        LastUsable = 68,// ( 64 | 4 ),
        /// <summary>
        /// Датчик неаккуратен
        /// </summary>
        SensorNotAccurate = 80,// ( 64 | 16 ),
        /// <summary>
        /// Неправильный датчик, занижено
        /// </summary>
        SensorNotAccurateLow = (64 | 16 | 1),
        /// <summary>
        /// Неправильный датчик, увеличено
        /// </summary>
        SensorNotAccurateHigh = (64 | 16 | 2),
        /// <summary>
        /// Выход за ЕГУ
        /// </summary>
        EGUExeeded = 84,// ( 64 | 16 | 4 ),
        /// <summary>
        /// Выход за ЕГУ снизу
        /// </summary>
        EGUExeededLow = (64 | 16 | 4 | 1),
        /// <summary>
        /// Выход за ЕГУ сверху
        /// </summary>
        EGUExeededHigh = (64 | 16 | 4 | 2),
        /// <summary>
        /// Значению не доступно ни при каких обстоятельствах
        /// </summary>
        SubNormal = 88,//( 64 | 16 | 8 ),
        /// <summary>
        /// Значение вручную заменено на другое
        /// </summary>
        LocalOverride = 216,//( 128 | 64 | 16 | 8 ),

        /// <summary>
        /// Замещающее значение
        /// </summary>
        Calculated = 193,
        /// <summary>
        /// Данные, считанные при опросе устройства
        /// </summary>
        CurrentData = 220,//( 128 | 64 | 16 | 4 ),
        /// <summary>
        /// Данные, считанные из очереди запросов
        /// </summary>
        QueueData = 224,
        /// <summary>
        /// Данные, считанные из очереди запросов с приоритетом 1
        /// </summary>
        QueueDataPrior1 = 228,
        /// <summary>
        /// Данные, считанные из очереди запросов с приоритетом 2
        /// </summary>
        QueueDataPrior2 = 232,
        /// <summary>
        /// Данные, считанные из очереди запросов с приоритетом 3
        /// </summary>
        QueueDataPrior3 = 206,
        /// <summary>
        /// Данные, считанные из очереди запросов с приоритетом 1 и это первый результат запроса
        /// </summary>
        QueueDataStartPrior1 = 240,
        /// <summary>
        /// Данные, считанные из очереди запросов с приоритетом 2 и это первый результат запроса
        /// </summary>
        QueueDataStartPrior2 = 244,
        /// <summary>
        /// Данные, считанные из очереди запросов с приоритетом 3 и это первый результат запроса
        /// </summary>
        QueueDataStartPrior3 = 248,
        /// <summary>
        /// Агрегированные данные
        /// </summary>
        AggregatePropertyModa = 65,
        /// <summary>
        /// Quality is bit-coded: the bits 128|64 (Mask, 192) give the main class, with Good = 192,
        /// Uncertain = 64 and Bad = 0. The low bits carry the detail, e.g. LastUsable 68 = 64|4.
        /// Good and Mask share 192, so a raw 192 reads back under either name. Codes such as
        /// Calculated (193), ErrorCode (252) and the QueueData series do not follow the pattern of
        /// the commented values; test them by exact value, not with bit masks.
        /// </summary>
        ErrorCode = 252,

        /// <summary>
        /// Значение сохранено как история (данные команды), а не считано с устройства
        /// </summary>
        Historical = 196,// ( 128 | 64 | 4 ),
        /// <summary>
        /// Значение ещё не считано (начальное)
        /// </summary>
        Initial = 32,
        /// <summary>
        /// Устройство не отвечает
        /// </summary>
        NoReply = 40,// ( 32 | 8 ),
        /// <summary>
        /// Значение сомнительно (источники расходятся)
        /// </summary>
        Caution = 72,// ( 64 | 8 ),
        /// <summary>
        /// Значение нужно перечитать с устройства
        /// </summary>
        Device = 76// ( 64 | 8 | 4 )
    }
}
