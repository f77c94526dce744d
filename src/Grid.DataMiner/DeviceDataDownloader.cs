/*
 * Queues read commands for metering devices on a Sandbox connection and tracks them until they
 * finish. Each queueing method builds a command through ObjectCommandFactory, usually with a start
 * and end time, and hands it to CommandManager. Only an accepted command is stored in
 * PushedCommands and subscribed to its Completed and StateChanged events. A state change raises
 * PollProgressChanged with a per-device progress computed from the still-tracked commands.
 * Completion removes the command and raises the completed event that matches its type. Status and
 * progress queries read only PushedCommands, and Stop detaches the handlers and empties that list.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Grid.Commands;
using Grid.Measures;
using NLog;
using Sandbox;

#endregion

namespace Grid.DataMiner
{
    public class DeviceDataDownloader : IDeviceDataDownloader
    {
        /// <summary>
        /// Commands accepted by CommandManager and not yet completed; command_Completed removes
        /// each one and Stop clears them all. Every status and progress query is computed from this
        /// list alone, so a finished command no longer counts.
        /// </summary>
        private IList<IObjectCommand> PushedCommands = new List<IObjectCommand>();

        private IObjectBase _channel;

        private Logger _logger;

        public IMeteringsStorage MeteringsStorage { get; set; }

        public SandboxConnectionEx SandboxConnection { get; set; }

        public ICommandManager CommandManager { get; set; }

        public event EventHandler<DeviceStatusChangedArgs> DeviceStatusChanged;

        public event EventHandler<DevicePollCompletedArgs> DevicePollCompleted;

        public event EventHandler<DevicePollCompletedArgs> EventPollCompleted;

        public event EventHandler<DevicePollCompletedArgs> ProfilePollCompleted;

        public event EventHandler<DevicePollCompletedArgs> TimeSyncCompleted;

        public event EventHandler<DevicePollProgressChangedArgs> PollProgressChanged;

        /// <summary>
        /// Enqueue all device tasks (poll all data like voltages, currents etc from the first day of the previous month to now).
        /// </summary>
        /// <param name="device"></param>
        public void ProcessDevice(IObjectBase device)
        {
            var meter = device;

            // The window starts on the first day of the previous month at midnight. On 15 March,
            // AddDays(-15 + 1) gives 1 March and AddMonths(-1) gives 1 February; the window ends
            // at the current time.
            var startTime = DateTime.Today;
            startTime = startTime.AddDays(-DateTime.Today.Day + 1);
            ProcessDevice(meter, startTime.AddMonths(-1), DateTime.Now);
        }

        /// <summary>
        /// Enqueue all device tasks (poll all data like voltages, currents etc) for period.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        public void ProcessDevice(IObjectBase device, DateTime startTime, DateTime endTime)
        {
            // Two separate commands are queued, properties then events; each is tracked and
            // completes on its own.
            PushQueryCommand(device, CommandType.ReadProperties_700015, startTime, endTime);
            PushQueryCommand(device, CommandType.ReadEvents_700013, startTime, endTime);
        }

        public void ProcessDevice(IEnumerable<IObjectBase> devices)
        {
            // Applies the default previous-month window to each device in enumeration order.
            foreach (var device in devices)
            {
                ProcessDevice(device);
            }
        }

        public void ProcessDeviceEvents(IObjectBase device, DateTime startTime, DateTime endTime)
        {
            PushQueryCommand(device, CommandType.ReadEvents_700013, startTime, endTime);
        }

        /// <summary>
        /// Enqueue device task (pull out all events of specific meter from the first day of the previous month to now).
        /// </summary>
        /// <param name="device"></param>
        public void ProcessDeviceEvents(IObjectBase device)
        {
            var meter = device;

            // Same default window as ProcessDevice: the first day of last month up to now.
            var startTime = DateTime.Today;
            startTime = startTime.AddDays(-DateTime.Today.Day + 1);
            ProcessDeviceEvents(meter, startTime.AddMonths(-1), DateTime.Now);
        }

        /// <summary>
        /// Unlike the one-argument overload, this sends a properties read tagged with a profile
        /// type derived from the interval.
        /// </summary>
        public void ProcessDeviceProfiles(IObjectBase device, IntervalType interval, DateTime startTime,
                                          DateTime endTime)
        {
            PushProfileQueryCommand(device, interval, startTime, endTime);
        }

        /// <summary>
        /// Enqueue device task (pull out the profile of the interval from the first day of the previous month to now).
        /// </summary>
        public void ProcessDeviceProfiles(IObjectBase device, IntervalType interval)
        {
            var startTime = DateTime.Today.AddDays(-DateTime.Today.Day + 1);
            PushProfileQueryCommand(device, interval, startTime.AddMonths(-1), DateTime.Now);
        }

        /// <summary>
        /// Enqueue device task (pull out all profiles of specific meter from the first day of the previous month to now).
        /// </summary>
        /// <param name="device"></param>
        public void ProcessDeviceProfiles(IObjectBase device)
        {
            var meter = device;

            var startTime = DateTime.Today;
            startTime = startTime.AddDays(-DateTime.Today.Day + 1);

            // Queues the same untagged properties read that ProcessDevice sends, so this command
            // carries no profile type.
            PushQueryCommand(meter, CommandType.ReadProperties_700015, startTime.AddMonths(-1), DateTime.Now);
        }

        /// <summary>
        /// Enqueue device task (check time synchronization between current machine and device).
        /// </summary>
        /// <param name="device"></param>
        public void ProcessDeviceTimeSync(IObjectBase device)
        {
            // The time check carries no start or end time.
            PushTimeCommand(device);
        }

        /// <summary>
        /// Stop devices processing.
        /// </summary>
        public void Stop()
        {
            // Handlers are detached before the list is cleared, so later events from these
            // commands no longer reach this object; the commands themselves are not cancelled with
            // CommandManager.
            foreach (var command in PushedCommands)
            {
                command.Completed -= command_Completed;

                command.StateChanged -= command_StateChanged;
            }

            PushedCommands.Clear();
        }

        public void CancelDownload(IObjectBase meter)
        {
            // Matches by Id, so a different object instance for the same meter still selects its
            // commands. Only tracked commands are affected.
            foreach (var command in PushedCommands.Where(command => command.Object.Id == meter.Id))
            {
                CommandManager.CancelCommand(command);
            }
        }

        /// <summary>
        /// Sandbox channel of devices.
        /// </summary>
        public IObjectBase Channel
        {
            get { return _channel; }
            set { _channel = value; }
        }

        /// <summary>
        /// Joins the results of the agent's tracked commands: if they are all equal, that result is
        /// returned; otherwise Success wins over Abort, which wins over Error.
        /// </summary>
        public CommandResult CheckDeviceStatus(IObjectBase agent)
        {
            var results =
                PushedCommands.Where(command => command.Object.Id == agent.Id).Select(command => command.Result).ToList();

            // Example: [Error, Success] gives Success and [Error, Abort] gives Abort. With no
            // tracked commands Distinct has zero elements, no check matches and Exist is returned.
            if (results.Distinct().Count() == 1)
            {
                return results.FirstOrDefault();
            }

            if (results.Any(result => result == CommandResult.Success))
            {
                return CommandResult.Success;
            }

            if (results.Any(result => result == CommandResult.Abort))
            {
                return CommandResult.Abort;
            }

            if (results.Any(result => result == CommandResult.Error))
            {
                return CommandResult.Error;
            }

            return CommandResult.Exist;
        }

        public IDictionary<IObjectBase, CommandResult> CheckDevicesStatus(IEnumerable<IObjectBase> devices)
        {
            // ToDictionary throws when the same device appears twice in devices.
            return devices.ToDictionary(device => device, CheckDeviceStatus);
        }

        /// <summary>
        /// The devices of the tracked commands whose joint result (CheckDeviceStatus) gives the status:
        /// a success is Good, a failure, cancel or timeout Bad, any other Unknown.
        /// </summary>
        public IEnumerable<IObjectBase> GetDeviceWithStatus(DeviceDataDownloadStatus status)
        {
            // Deduplicates by Id, keeping the first command's object, so each device is checked
            // once even with several commands queued.
            return PushedCommands.Select(command => command.Object).GroupBy(device => device.Id).Select(group => group.First())
                .Where(device => ToDownloadStatus(CheckDeviceStatus(device)) == status).ToList();
        }

        private static DeviceDataDownloadStatus ToDownloadStatus(CommandResult result)
        {
            switch (result)
            {
                case CommandResult.Successed:
                    return DeviceDataDownloadStatus.Good;
                case CommandResult.Failed:
                case CommandResult.Canceled:
                case CommandResult.Timeout:
                    return DeviceDataDownloadStatus.Bad;
                default:
                    return DeviceDataDownloadStatus.Unknown;
            }
        }

        private void PushQueryCommand(IObjectBase meter, CommandType type, DateTime startTime, DateTime endTime)
        {
            // The window is written into CommandData before the push, so it is already part of the
            // command when CommandManager receives it.
            var commmand = ObjectCommandFactory.Create(SandboxConnection.AddressSpace, meter, type);
            commmand.CommandData.Set(PropertyType.StartTime_356, startTime);
            commmand.CommandData.Set(PropertyType.EndTime_300, endTime);

            // A rejected command is neither tracked nor subscribed, so it never shows up in status
            // or progress.
            if (CommandManager.PushCommand(commmand))
            {
                PushedCommands.Add(commmand);

                commmand.Completed += command_Completed;

                commmand.StateChanged += command_StateChanged;
            }
        }

        private void PushProfileQueryCommand(IObjectBase meter, IntervalType interval, DateTime startTime, DateTime endTime)
        {
            int value;

            // Maps the interval to the profile type number stored on the command: Day or T_1DAY
            // gives 2, Month or T_1MON gives 3, and any other interval gives 0.
            // GetProgressForMeter groups commands by these same three numbers.
            switch (interval)
            {
                case IntervalType.T_1DAY:
                case IntervalType.Day:
                    value = 2;
                    break;
                case IntervalType.T_1MON:
                case IntervalType.Month:
                    value = 3;
                    break;
                default:
                    value = 0;
                    break;

            }
                
            var commmand = ObjectCommandFactory.Create(SandboxConnection.AddressSpace, meter, type: CommandType.ReadProperties_700015);
            commmand.CommandData.Set(PropertyType.StartTime_356, startTime);
            commmand.CommandData.Set(PropertyType.EndTime_300, endTime);
            commmand.CommandData.Set(PropertyType.ProfileType_1410, value);

            if (CommandManager.PushCommand(commmand))
            {
                PushedCommands.Add(commmand);

                commmand.Completed += command_Completed;

                commmand.StateChanged += command_StateChanged;
            }
        }

        private void command_StateChanged(object sender, ObjectCommandStateChangedEventArgs e)
        {
            // Progress is summed over all of the device's tracked commands, not only the one whose
            // state changed.
            var progress = GetProgressForMeter(e.Command.Object);

            // The event is raised only when a handler is attached. The progress passed is the device total
            // after this state change.
            var handler = PollProgressChanged;
            if (handler != null)
                handler(this, new DevicePollProgressChangedArgs() {device = e.Command.Object, Progress = progress});
        }

        private void PushTimeCommand(IObjectBase meter)
        {
            var commmand = ObjectCommandFactory.Create(SandboxConnection.AddressSpace, meter, type: CommandType.CheckTimeSynchronization_700011);
            if (CommandManager.PushCommand(commmand))
            {
                PushedCommands.Add(commmand);

                commmand.Completed += command_Completed;

                commmand.StateChanged += command_StateChanged;
            }
        }

        private void command_Completed(object sender, ObjectCommandCompleteEventArgs e)
        {
            var command = e.Command;

            // The command is removed before any handler runs, so the device's status and progress
            // seen by handlers no longer include it.
            PushedCommands.Remove(command);

            switch (command.Type)
            {
                case CommandType.ReadEvents_700013:
                    // The event is raised only when a handler is attached.
                    var eventHandler = EventPollCompleted;
                    if (eventHandler != null)
                        eventHandler(this, new DevicePollCompletedArgs(command));
                    break;

                case CommandType.ReadProperties_700015:
                    var profileHandler = ProfilePollCompleted;
                    if (profileHandler != null)
                        profileHandler(this, new DevicePollCompletedArgs(command));
                    break;

                case CommandType.CheckTimeSynchronization_700011:
                    var timeHandler = TimeSyncCompleted;
                    // A time check whose stored reading fails CheckDeviceTime is reported with
                    // TimeSyncError and the device. The set and get sync types, and any unlisted
                    // type, raise nothing.
                    if (timeHandler != null)
                        timeHandler(this, CheckDeviceTime(e.Command.Object) ? new DevicePollCompletedArgs(command) : new DevicePollCompletedArgs(command, DevicePollStatus.TimeSyncError, command.Object));
                    break;

                case CommandType.SetTimeSynchronization_700012:
                case CommandType.GetTimeSynchronization_700014:
                    break;
            }
        }

        private bool CheckDeviceTime(IObjectBase device)
        {
            // Asks storage for the instant average of measure type T_1200902 for the device. It
            // uses the result of GetDevice when that is not null, and the given object otherwise.
            var meteringRequstParms = new MeteringRequestParams(new[] {device.GetDevice() ?? device},
                                                                 new[]
                                                                 {
                                                                     new ChannelDescription(Grid.Measures.Type.T_1200902,
                                                                                            IntervalType.Instant,
                                                                                            ValueInterpretation.Avarage)
                                                                 })
                                          {AggregationByChannels = Aggregation.Avarage};

            var lastMetering = MeteringsStorage.GetMeterings(meteringRequstParms).LastOrDefault();

            // Only the last returned metering counts: the check passes when its value is strictly
            // below 2000, and an empty result fails it.
            if ((lastMetering != null) && lastMetering.Value < 2000)
            {
                return true;
            }

            return false;
        }

        public IMiner Miner { get; set; }

        public DeviceDataDownloader(IObjectBase channel, IMiner miner, IMeteringsStorage meteringsStorage, SandboxConnectionEx sandboxConnection)
        {
            _logger = NLog.LogManager.GetCurrentClassLogger();

            MeteringsStorage = meteringsStorage;
            SandboxConnection = sandboxConnection;
            // The connection also serves as the command manager, so both pushes and cancels go
            // through it.
            CommandManager = sandboxConnection;

            Channel = channel;
            Miner = miner as Miner;
        }

        public double GetProgressForMeter(IObjectBase agent)
        {
            double allProgress = 0;
            // Commands are split by type and profile number, each group is averaged and the
            // averages are added. Example: events at 50 and 70 average 60, and a time check at 100
            // brings the total to 160, so the result can exceed any single command's progress.
            List<IObjectCommand> commands = PushedCommands.Where(command => command.Object.Id == agent.Id).ToList();

            // A properties read whose profile number reads as none of 0, 2 or 3 falls into no
            // group, and neither does any command of an unlisted type.
            List<IObjectCommand> profileCommands =
                commands.Where(command => command.Type == CommandType.ReadProperties_700015 && command.CommandData.Get(PropertyType.ProfileType_1410, 1) == 0).ToList();
            List<IObjectCommand> monthProfileCommands =
    commands.Where(command => command.Type == CommandType.ReadProperties_700015 && command.CommandData.Get(PropertyType.ProfileType_1410, 1) == 3).ToList();
            List<IObjectCommand> dayProfileCommands =
    commands.Where(command => command.Type == CommandType.ReadProperties_700015 && command.CommandData.Get(PropertyType.ProfileType_1410, 1) == 2).ToList();
            IEnumerable<IObjectCommand> timeSyncCommands =
                commands.Where(command => command.Type == CommandType.CheckTimeSynchronization_700011);
            List<IObjectCommand> eventCommands =
                commands.Where(command => command.Type == CommandType.ReadEvents_700013).ToList();

           var profilesProgress = GetCommandProgress(profileCommands);
           var monthProfileProgress = GetCommandProgress(monthProfileCommands);
           var dayProfileProgress = GetCommandProgress(dayProfileCommands);
           var timeProgress = GetCommandProgress(timeSyncCommands);
           var eventsProgress = GetCommandProgress(eventCommands);
            allProgress += profilesProgress + monthProfileProgress + dayProfileProgress + timeProgress + eventsProgress;

            return allProgress;
        }

        private double GetCommandProgress(IEnumerable<IObjectCommand> commands)
        {
            // An empty group adds 0 instead of dividing by a zero count.
            if (!commands.Any())
            {
                return 0;
            }
            // Plain mean of the group: progress 40 and 60 gives 50.
            return commands.Sum(command => command.Progress)/commands.Count();
        }
    }
}
