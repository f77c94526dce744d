/*
 * Contract for a disposable service bound to a channel, holding a timer, a concurrent map of
 * commands to times, a query period, and QueryCommands.
 */
using System;
using System.Collections.Concurrent;
using System.Timers;
using Grid.Commands;

namespace Grid.DataMiner
{
    public interface ITimeSyncService : IDisposable
    {
        IObjectBase Channel { get; set; }
        Timer SyncTimer { get; set; }
        ConcurrentDictionary<IObjectCommand, DateTime> CommandPool { get; set; }
        int QueryPeriod { get; set; }

        void QueryCommands();
    }
} // Grid.DataMiner
