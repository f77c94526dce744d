namespace TalriVex
{

    /// <summary>
    /// Типы допустимых каналов проктолов
    /// </summary>
    public enum EProtocolChannel
    {
        /// <summary>
        /// Неопознанный тип
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Meridian v1.0 - обратная совместимость
        /// </summary>
        OM1_HDLC = 0,

        /// <summary>
        /// APT-20
        /// </summary>
        APT = 3,

        /// <summary>
        /// IEC-870 4 Port
        /// </summary>
        IEC101 = 4,

        /// <summary>
        /// IEC-870 104 Port
        /// </summary>
        IEC104 = 5,

        InternalChan = 6,

        /// <summary>
        /// Climex Task
        /// </summary>
        ClimexTask = 7,

        /// <summary>
        /// Radiowatch
        /// </summary>
        Radiowatch = 8,

    }

    /// <summary>
    /// Тип резервирования выбранного канала - дополнение к перечислению EProtocolChannel
    /// </summary>
    public enum EnTypeChannel
    {
        /// <summary>
        /// Zero is the default value, so an unset field of this type reads as UnknownOrAbsent. In
        /// EProtocolChannel, by contrast, zero is OM1_HDLC and Unknown is -1.
        /// </summary>
        UnknownOrAbsent = 0,
        ChannelMain = 1,
        ChannelReserve = 2,
        Subbloks = 3,
        /// <summary>
        /// Каналы для Radiowatch (отображение по ОБЪЕКТАМ)
        /// </summary>
        RadioWatch = 4,
        /// <summary>
        /// Канал операторской панели (отображение по ОБЪЕКТАМ)
        /// </summary>
        OperatorPanel = 5,
    }

}
