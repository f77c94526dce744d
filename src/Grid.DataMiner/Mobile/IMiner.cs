using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Grid.DataMiner.Mobile
{
    [Serializable]
    [DataContract]
    public enum MiningState
    {
        [EnumMember]
        Stopped,
        [EnumMember]
        Scanning,
        [EnumMember]
        Mining,
        [EnumMember]
        Waiting,
        [EnumMember]
        Completed,

        // The same values under the names 005 uses.
        Working = Mining,
        Paused = Scanning
    }

    /// <summary>
    /// Mobile poll: devices are placed in a query plan, and per-device task progress and statistics
    /// are reported back.
    /// </summary>
    public interface IMiner
    {
        MiningState MiningState { get; }
        IEnumerable<IObjectBase> QueryPlan { get; }
        IStatistics Statistics { get; }

        /// <summary>
        /// Добавление устройств в процесс мобильного опроса
        /// </summary>
        /// <param name="objects"></param>
        void AddToQueryPlan(IEnumerable<IObjectBase> objects);
        /// <summary>
        /// Очистка плана опроса
        /// </summary>
        void ClearQueryPlan();
        /// <summary>
        /// Получение конфигурации опроса
        /// </summary>
        /// <returns></returns>
        Config GetConfig();
        void SetConfig(Config config);
        /// <summary>
        /// Исключить устройства из опроса
        /// </summary>
        /// <param name="objects">Устройства, которые следует исключить</param>
        void Ignore(IEnumerable<IObjectBase> objects);
        /// <summary>
        /// Получение состояния процесса опроса выбранных устройств
        /// </summary>
        /// <param name="objects">Запрашиваемые устройства</param>
        /// <returns></returns>
        IEnumerable<ObjectTasksState> ObjectsState(IEnumerable<IObjectBase> objects);

        /// <summary>
        /// Событие фиксирует изменение состояния зашедшего майнера
        /// </summary>
        event EventHandler<MinerStateChangedArgs> StateChanged;
        /// <summary>
        /// Событие фиксирует изменение статуса выполнения заданий на устройстве
        /// </summary>
        event EventHandler<ObjectTasksState.TaskStateChangedArgs> TaskStateChanged;
    }
}
