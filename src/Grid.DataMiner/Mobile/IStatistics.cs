/*
 * Read-only counters for a mobile poll, split into totals and the subset of devices now online,
 * each with a completed count and a progress; Changed carries flags saying which device list
 * changed.
 */
using System;
using System.Collections.Generic;

namespace Grid.DataMiner.Mobile
{
    public interface IStatistics
    {
        int TotalDeviceCount { get; }
        int TotalCompletedDeviceCount { get; }
        double TotalProgress { get; }
        int OnlineDeviceCount { get; }
        int OnlineCompletedDeviceCount { get; }
        double OnlineProgress { get; }
        IEnumerable<IObjectBase> OnlineDevices { get; }
        IEnumerable<IObjectBase> FailedDevices { get; }
        /// <summary>
        /// Фиксирует изменение статистики опроса устройстава
        /// </summary>
        event EventHandler<StatisticsChangedArgs> Changed;
    }
}
