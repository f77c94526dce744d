using VELRENIA.Model.DLMS;

namespace VELRENIA.Model.RelayConfig
{
    /// <summary>
    /// Описатель режимов работы реле и команд контроля отключения для упрощения взаимодействия с методами управления РАСУЭ
    /// </summary>
    public struct RelayModeInfo
    {
        /// <summary>
        /// Автоматическое переподключение после отключения
        /// </summary>
        public bool AutoReconnect;

        /// <summary>
        /// Ручное отключение неактивно
        /// </summary>
        public bool ManualDisconnect;

        /// <summary>
        /// Команда переподключения
        /// </summary>
        public ReconnectMode ReconnectCommand;
    }
}
