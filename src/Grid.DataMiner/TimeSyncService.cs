/*
 * Re-pushes meter time-setting commands while a meter's clock drift stays within a window. On each
 * SyncTimer tick, QueryCommands pushes every pooled command whose deadline has not passed. When a
 * command whose Id is in PushedCommandsID completes, a background task reads the meter's averaged
 * time difference and may queue a new SET_METER_TIME valid for one minute. CommandPool and
 * PushedCommandsID are assigned from outside, and this class never starts SyncTimer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Grid.Commands;
using Grid.Measures;
using Sandbox;
using Timer = System.Timers.Timer;

namespace Grid.DataMiner
{
    internal class TimeSyncService: ITimeSyncService
    {
        /// <summary>
        /// Timer interval in milliseconds.
        /// </summary>
        private int _queryPeriod = 1000;
        /// <summary>
        /// Upper bound of the time difference for which a correction is queued.
        /// </summary>
        private double _correctionPeriod = 300.0;

        private SandboxConnectionEx _sandboxConnection;
        private IMiner _miner;
        
        private readonly ICommandManager _commandManager;

        /// <summary>
        /// Only completions of commands with these Ids are processed. Must be assigned before any
        /// command completes.
        /// </summary>
        public List<int> PushedCommandsID;

        public void Dispose()
        {
            if (SyncTimer != null)
            {
                SyncTimer.Stop();
                SyncTimer.Dispose();
            }
        }

        public IObjectBase Channel { get; set; }
        public Timer SyncTimer { get; set; }

        public ConcurrentDictionary<IObjectCommand, DateTime> CommandPool { get; set; }

        public int QueryPeriod
        {
            get { return _queryPeriod; }
            set
            {
                _queryPeriod = value;
                // SyncTimer is created in the constructor, so the interval can be changed at any
                // time afterwards.
                SyncTimer.Interval = value;
            }
        }

        public TimeSyncService(IObjectBase channel, ICommandManager commandManager, IMiner miner, SandboxConnectionEx sandboxConnection)
        {
            _miner = miner;
            Channel = channel;
            _commandManager = commandManager;

            _commandManager.CommandCompleted += OnCommandComplete;

            _sandboxConnection = sandboxConnection;

            SyncTimer = new Timer(QueryPeriod);
            SyncTimer.Elapsed +=
                delegate
                {
                    QueryCommands();
                };
        }

        public void QueryCommands()
        {
            if (CommandPool != null)
                foreach (var pair in CommandPool)
                {
                    // The value is a deadline, and entries are never removed here. An entry added
                    // at time T with deadline T+60 s is pushed on about 60 ticks at 1000 ms.
                    if( pair.Value > DateTime.Now)
                        _commandManager.PushCommand(pair.Key);
                }
        }

        private void OnCommandComplete(object sender, CommandCompletedEventArgs e)
        {
            if (!PushedCommandsID.Contains(e.Command.Id))
                return;

            // The result is handled on a separate task so the event raiser is not blocked by the
            // storage query.
            Task.Factory.StartNew(() => ProcessCommandResult(e.Command));
        }

        private void ProcessCommandResult(IObjectCommand command)
        {
            try
            {
                // Only correct or warning results lead to a time check. Any exception in the check
                // is swallowed.
                if (command.Result == CommandResult.CORRECT || command.Result == CommandResult.WARNING)
                {
                    var type = command.Type;
                    if (type == CommandType.SET_METER_TIME)
                    {
                        CheckTime(command.Object);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void CheckTime(IObjectBase meter)
        {
            // Requests the meter's DIFFERENCE_OF_TIME averaged across channels and takes the first
            // result.
            var timeDifference = _miner.MeteringStorage.GetMeterings(new MeteringRequestParams(new[] { meter },
                                                                              new[]{ new ChannelDescription(Measures.Type.DIFFERENCE_OF_TIME)})
                                                                              {
                                                                                  AggregationByChannels = Aggregation.AVERAGE
                                                                              }).FirstOrDefault();

            // A difference of 10 queues a new command. A difference of 1 or 400 does not, given
            // the default bound of 300.
            if (timeDifference.Value < _correctionPeriod && timeDifference.Value > 2)
                CommandPool.TryAdd(ObjectCommandFactory.Create(_sandboxConnection.AddressSpace, meter, CommandType.SET_METER_TIME), DateTime.Now.AddMinutes(1));
        }
    }
}
