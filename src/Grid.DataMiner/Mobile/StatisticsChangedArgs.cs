using System;

namespace Grid.DataMiner.Mobile
{
    /// <summary>
    /// The flags let listeners skip rebuilding the online and error lists when these did not
    /// change.
    /// </summary>
    public class StatisticsChangedArgs : EventArgs
    {
        public IStatistics Statistics { get; private set; }
        public bool OnlineListChanged { get; private set; }
        public bool ErrorsListChanged { get;private set; }

        /// <summary>
        /// Конструктор события
        /// </summary>
        /// <param name="statistics">Статистика опроса</param>
        /// <param name="onlineListChanged">Флаг указывает, что изменился список онлайн устройств</param>
        /// <param name="errorsListChanged">Флаг указывает, что изменился список устройств с ошибками</param>
        public StatisticsChangedArgs(IStatistics statistics, bool onlineListChanged, bool errorsListChanged)
        {
            Statistics = statistics;
            OnlineListChanged = onlineListChanged;
            ErrorsListChanged = errorsListChanged;
        }
    }
}
