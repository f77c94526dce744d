/*
 * Runs a collection subsystem: it starts a pool of sandboxes that host driver plugins, builds a
 * network scanner for each logical channel, and adds a data downloader and mobile polling for
 * channels that have a statistics child. Measures and events coming back from the sandboxes are
 * re-pointed from agents to their devices and written to storage. Agents whose measures have no
 * device are journaled once per run. Commands are passed to the sandbox connections, so
 * PushCommand and CancelCommand throw until Start has published them. The state moves Stopped,
 * Starting, Started, Stopping and back to Stopped, with each change read and written under _guard.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Common.Strings.Properties;
using Grid;
using Grid.Commands;
using Grid.DataMiner.Mobile;
using Grid.Events;
using Grid.Measures;
using Valnevia.Journal;
using NLog;
using Sandbox;
using Sandbox.Multisandbox;
using Thread.Utils;
using Settings = Grid.DataMiner.Properties.Settings;


namespace Grid.DataMiner
{
    /// <summary>
    /// Serves as both the command manager and the miner, handing every command call to the sandbox
    /// connections that Start creates.
    /// </summary>
    public class Miner : ICommandManager, IMiner
    {
        /// <summary>
        /// Used as the module name in journal entries for agents whose measures have no device.
        /// </summary>
        private string ModuleName = "Grid.DataMiner";
        private SandboxConnections _sandboxConnections;
        /// <summary>
        /// Null when the address space does not implement ISynchronizable. Start holds it as an
        /// upgradeable read lock while the sandboxes are built and run.
        /// </summary>
        private readonly ISynchronizable _addressSpaceSync;
        /// <summary>
        /// Read and written under _guard by Start, Stop, StartAsync and StopAsync, so the checks
        /// and moves between states stay atomic.
        /// </summary>
        private State _state;
        private readonly object _guard;
        /// <summary>
        /// Last task handed out by StartAsync or StopAsync. A start or stop asked for
        /// mid-transition is chained onto it, so it runs after the transition in progress.
        /// </summary>
        private Task _task;
        private readonly ObjectConsts _communicationRootId;
        private readonly IEventStorage _eventStorage;
        private readonly Logger _logger;

        /// <summary>
        /// Start and Stop cast this to MobileDevicePoll, so a value assigned through the setter
        /// must be one, or those casts throw InvalidCastException.
        /// </summary>
        private Mobile.IMiner _mobilePoll;
        public Mobile.IMiner MobilePoll
        {
            get { return _mobilePoll; }
            set { _mobilePoll = value; }
        }

        /// <summary>
        /// Start fills this with one scanner per logical channel, and OnChannelAdded adds one for
        /// each channel added later. Stop disposes the scanners and swaps in a new empty list.
        /// </summary>
        private IList<IDeviceScanner> _deviceScanners = new List<IDeviceScanner>();
        public IList<IDeviceScanner> DeviceScanners
        {
            get { return _deviceScanners; }
            set { _deviceScanners = value; }
        }

        /// <summary>
        /// Only channels that have a Statistics child get a downloader here. Stop replaces the list
        /// with an empty one.
        /// </summary>
        private IList<IDeviceDataDownloader> _dataDownloaders = new List<IDeviceDataDownloader>();
        public IList<IDeviceDataDownloader> DataDownloaders
        {
            get { return _dataDownloaders; }
            set { _dataDownloaders = value; }
        }

        /// <summary>
        /// Started after the sandboxes and scanners are up, and stopped after the sandboxes are
        /// disposed. Plugins added while running start only on the next Start.
        /// </summary>
        private readonly List<IPlugin> _plugins;
        /// <summary>
        /// Holds the agents already journaled for measures without a device. It is locked on itself
        /// and cleared on each Start, so each such agent is reported once per run.
        /// </summary>
        private readonly HashSet<IObjectBase> _badAgents;

        /// <summary>
        /// Throws InvalidOperationException while Starting, after Stop has cleared the connections,
        /// and before any start.
        /// </summary>
        public bool PushCommand(IObjectCommand objectCommand)
        {
            if (_sandboxConnections == null)
            {
                throw new InvalidOperationException("Подсистема сбора не запущена");
            }

            return _sandboxConnections.PushCommand(objectCommand);
        }

        public void CancelCommand(IObjectCommand command)
        {
            CancelCommand(command.Id);
        }

        public void CancelCommand(int id)
        {
            if (_sandboxConnections == null)
            {
                throw new InvalidOperationException("Подсистема сбора не запущена");
            }

            _sandboxConnections.CancelCommand(id);
        }

        /// <summary>
        /// Unlike the other command methods, this returns an empty array instead of throwing when
        /// not started.
        /// </summary>
        public IEnumerable<IObjectCommand> GetCommands(string userId, IEnumerable<CommandType> types)
        {
            if (_sandboxConnections == null)
            {
                return new IObjectCommand[] { };
            }

            return _sandboxConnections.GetCommands(userId, types);
        }

        public event EventHandler<CommandCompletedEventArgs> CommandCompleted;

        /// <summary>
        /// Completion events from the sandboxes are re-raised by OnCommandCompleted with this miner
        /// as the sender.
        /// </summary>
        private void InitCommandManagerProxy(ICommandManager sandboxConnection)
        {
            sandboxConnection.CommandCompleted += OnCommandCompleted;
        }

        private void OnCommandCompleted(object sender, CommandCompletedEventArgs e)
        {
            if (CommandCompleted == null)
            {
                return;
            }

            e.Raise(this, ref CommandCompleted);
        }

        /// <summary>
        /// The constructor only wires dependencies, sets the state to Stopped and computes the
        /// plugin paths once. communicationRootTypeId picks the root for the sandboxes and for
        /// ApplyPluginsLogsPath, while GetChannels always uses ObjectConsts.Communication.
        /// </summary>
        public Miner(IAddressSpace addressSpace, IMeteringsStorage storage, IEventStorage eventStorage, ObjectConsts communicationRootTypeId = ObjectConsts.Communication)
        {
            // The mobile poll gets this miner and a checker over the same metering storage that
            // measures are written to.
            _mobilePoll = new MobileDevicePoll(this) { MeteringsChecker = new MeteringsChecker(storage) };
            AddressSpace = addressSpace;
            _addressSpaceSync = AddressSpace as ISynchronizable;
            _guard = new object();
            _state = State.Stopped;
            _communicationRootId = communicationRootTypeId;
            MeteringStorage = storage;
            _eventStorage = eventStorage;
            PluginsSearchPath = GetPluginsSearchPath();
            PluginsLogsPath = GetPluginsLogsPath();
            _logger = NLog.LogManager.GetCurrentClassLogger();
            _plugins = new List<IPlugin>();
            _badAgents = new HashSet<IObjectBase>();
        }

        public void AddPlugin(IPlugin plugin)
        {
            _plugins.Add(plugin);
        }

        public void Start()
        {
            lock (_guard)
            {
                // Only a stopped miner starts; a second concurrent call sees Starting and returns
                // at once.
                if (State != State.Stopped)
                {
                    return;
                }

                State = State.Starting;
            }

            // Clearing here lets agents still lacking a device be journaled again on this run.
            lock (_badAgents)
            {
                _badAgents.Clear();
            }

            var logger = NLog.LogManager.GetCurrentClassLogger();
            SandboxConnections sandboxConnection = null;
            try
            {
                NotifyStateChanged();

                logger.Info("Начинается процедура запуска подсистемы сбора");
                logger.Info("Генерация адресного пространства для библиотек драйверов (плагинов)...");

                Stopwatch allStartTimer = new Stopwatch();
                allStartTimer.Start();

                // Pool size scales with cores, for example a setting of 2 on a 4-core machine
                // gives 8 sandboxes.
                var poolSize = Settings.Default.MaxSandboxCountForLogicProcessor * Environment.ProcessorCount;
                using (new UpgradeableReadSync(_addressSpaceSync))
                {
                    logger.Info("Подготовка к запуску песочницы для библиотек драйверов...");
                    Stopwatch preparePoolTimer = new Stopwatch();
                    preparePoolTimer.Start();
                    sandboxConnection = new SandboxConnections(AddressSpace, _communicationRootId, PluginsSearchPath, PluginsLogsPath, poolSize);
                    // Handlers are attached before Run, so data the sandboxes produce as they
                    // start reaches storage.
                    sandboxConnection.MeasuresRecieved += OnMeasuresRecieved;
                    sandboxConnection.EventsRecieved += OnEventsRecieved;
                    logger.Info(string.Format("Подготовка к запуску песочниц завершена за {0} мс", preparePoolTimer.ElapsedMilliseconds));
                    preparePoolTimer.Restart();

                    logger.Info("Запуск песочницы и библиотек драйверов...");
                    sandboxConnection.Run();
                    logger.Info(string.Format("Запуск песочниц завершен за {0} мс", preparePoolTimer.ElapsedMilliseconds));
                    logger.Info(string.Format("Запуск подсистемы сбора завершен за {0} мс", allStartTimer.ElapsedMilliseconds));
                }

                // The connections are published only after Run succeeds, so until then command
                // methods keep throwing.
                _sandboxConnections = sandboxConnection;
                lock (_guard)
                {
                    InitCommandManagerProxy(_sandboxConnections);
                    // The state becomes Started before scanners are built. A failure from here on
                    // therefore makes the catch block call Stop rather than dispose by hand.
                    State = State.Started;

                    // The parameter number lists are read once and shared by all channels in the
                    // loop.
                    var channels = GetChannels();
                    var timeSyncParamsNumbers = GetTimeSyncParamsNumbers();
                    var queryParamsNumbers = GetQueryParamsNumbers();

                    foreach (var channel in channels)
                    {
                        CheckAndFixSystemParametersLinks(channel, timeSyncParamsNumbers, queryParamsNumbers);
                        DeviceScanner scanner;
                        // A Statistics child selects the mobile path: a downloader plus a
                        // statistics scanner with a fixed period of 5000, both wired to the mobile
                        // poll. Other channels get a device scanner with the configured period.
                        var stat = channel.ChildOfType(ObjectConsts.Statistics);
                        if (stat != null)
                        {
                            SandboxConnectionEx sandBox = _sandboxConnections.GetConnectionByChannelId(channel.Id);
                            DeviceDataDownloader downloader = new DeviceDataDownloader(channel,this,
                                MeteringStorage,sandBox);
                            scanner = new DeviceScanner(channel, ObjectConsts.Statistics, sandBox, sandBox, sandBox.AddressSpace as ISynchronizable, 5000);
                            scanner.NewDevicesDetected += OnNewDevicesDetected;
                            downloader.EventPollCompleted += ((MobileDevicePoll)MobilePoll).EventReaded;
                            downloader.ProfilePollCompleted += ((MobileDevicePoll)MobilePoll).ProfileReaded;
                            downloader.TimeSyncCompleted += ((MobileDevicePoll)MobilePoll).TimeSynced;
                            downloader.PollProgressChanged += ((MobileDevicePoll)MobilePoll).TaskProgressChanged;
                            scanner.NewNetmapProcessed += ((MobileDevicePoll)MobilePoll).PollOnlineMeters;
                            scanner.NewDevicesDetected += ((MobileDevicePoll)MobilePoll).AddMeterToPoll;
                            DataDownloaders.Add(downloader);
                        }
                        else
                        {
                            scanner = CreateDeviceScanner(channel);
                        }

                        DeviceScanners.Add(scanner);
                    }

                    // Mobile polling starts only when at least one channel has a Statistics child.
                    if (channels.Any(channel => channel.Children().Any(child => child.IsType(ObjectConsts.Statistics))))
                        ((MobileDevicePoll) MobilePoll).StartPoll(channels);
                }

                // Subscribed after the loop, so channels added later get only a regular device
                // scanner.
                _sandboxConnections.ChannelAdded += OnChannelAdded;

                AddressSpace.LinkRemoved += OnLinkRemoved;

                // All plugins start concurrently and each is waited on. A failure surfaces from
                // Wait into the catch block, which calls Stop because the state is already
                // Started.
                _plugins.Select(p => p.StartAsync()).ToList().ForEach(t => t.Wait());

                NotifyStateChanged();
            }
            catch (Exception e)
            {
                logger.Error(e, "Сбой при запуске подсистемы сбора: ");
                // What the failed start set up is taken down, so a later start begins afresh: once
                // Started, as Stop does it; before, the sandboxes that were built are disposed.
                if (State == State.Started)
                {
                    Stop();
                    return;
                }
                // Null when the SandboxConnections constructor itself threw.
                if (sandboxConnection != null)
                {
                    sandboxConnection.Dispose();
                    sandboxConnection.MeasuresRecieved -= OnMeasuresRecieved;
                    sandboxConnection.EventsRecieved -= OnEventsRecieved;
                }
                lock (_guard)
                {
                    _sandboxConnections = null;
                    State = State.Stopped;
                }
                NotifyStateChanged();
            }
        }

        /// <summary>
        /// Only direct children of the Communication root that are logical channels; deeper objects
        /// are not included.
        /// </summary>
        private List<IObjectBase> GetChannels()
        {
            return AddressSpace.Root(ObjectConsts.Communication).Children().Where(child => child.IsLogicalChannel()).ToList();
        }

        /// <summary>
        /// Started gives an empty completed task and Stopped runs Start on the pool. Stopping
        /// chains Start after the stop task. Starting matches no case and returns the running start
        /// task.
        /// </summary>
        public Task StartAsync()
        {
            lock (_guard)
            {
                switch (_state)
                {
                    case State.Started:
                        _task = Task.Factory.StartNew(() => { });
                        break;

                    case State.Stopped:
                        _task = Task.Factory.StartNew(Start);
                        break;

                    case State.Stopping:
                        _task = _task.ContinueWith(task => Start());
                        break;
                }

                return _task;
            }
        }

        public void Stop()
        {
            lock (_guard)
            {
                // Only a started miner stops, so a stop during Starting returns here; StopAsync
                // chains it instead.
                if (State != State.Started)
                {
                    return;
                }

                State = State.Stopping;
            }

            // Subscribers see Stopping before anything is torn down.
            NotifyStateChanged();

            // Unsubscribing first keeps OnChannelAdded from adding scanners while the existing
            // ones are being disposed.
            _sandboxConnections.ChannelAdded -= OnChannelAdded;

            AddressSpace.LinkRemoved -= OnLinkRemoved;

            SandboxConnections sandboxConnection;
            // Swapped out under the lock, so from here on the command methods throw and
            // GetCommands returns empty.
            lock (_guard)
            {
                sandboxConnection = _sandboxConnections;
                _sandboxConnections = null;
            }

            // Null entries are skipped; each scanner is detached from OnNewDevicesDetected before
            // it is disposed.
            foreach (var scanner in DeviceScanners) {
                if (scanner == null)
                    continue;
                scanner.NewDevicesDetected -= OnNewDevicesDetected;
                scanner.Dispose();
            }

            ((MobileDevicePoll) MobilePoll).StopPoll();
            // New lists are assigned instead of clearing, so code still holding the old list keeps
            // the disposed objects.
            if (DeviceScanners != null)
            {
                DeviceScanners = new List<IDeviceScanner>();
            }

            if (DataDownloaders != null)
            {
                DataDownloaders = new List<IDeviceDataDownloader>();
            }

            sandboxConnection.Dispose();
            sandboxConnection.MeasuresRecieved -= OnMeasuresRecieved;
            sandboxConnection.EventsRecieved -= OnEventsRecieved;

            // Plugins stop concurrently, after the sandboxes are gone, and each is waited on
            // before the state returns to Stopped.
            _plugins.Select(p => p.StopAsync()).ToList().ForEach(t => t.Wait());

            lock (_guard)
            {
                State = State.Stopped;
            }

            NotifyStateChanged();
        }

        /// <summary>
        /// Started runs Stop on the pool and Starting chains Stop after the start task. Stopped
        /// gives an empty completed task, and Stopping matches no case and returns the running stop
        /// task.
        /// </summary>
        public Task StopAsync()
        {
            lock (_guard)
            {
                switch (_state)
                {
                    case State.Started:
                        _task = Task.Factory.StartNew(Stop);
                        break;

                    case State.Starting:
                        _task = _task.ContinueWith(task => Stop());
                        break;

                    case State.Stopped:
                        _task = Task.Factory.StartNew(() => { });
                        break;
                }

                return _task;
            }
        }

        public event EventHandler<MinerStateChangedArgs> StateChanged;
        public event EventHandler<NewDevicesArgs> NewDevicesDetected;

        public IMeteringsStorage MeteringStorage { get; set; }
        public IAddressSpace AddressSpace { get; private set; }
        public string PluginsSearchPath { get; private set; }
        public string PluginsLogsPath { get; private set; }

        /// <summary>
        /// The setter raises nothing, so each caller calls NotifyStateChanged itself once the lock
        /// is released.
        /// </summary>
        public State State
        {
            get { return _state; }
            private set
            {
                if (_state == value)
                {
                    return;
                }
                _state = value;
            }
        }

        /// <summary>
        /// Points the log source property of the log settings folder under the communication root,
        /// and of its children of the default object type, at the drivers' log subfolder. It
        /// returns early when the roots or the communication root are absent.
        /// </summary>
        private void ApplyPluginsLogsPath()
        {
            if (AddressSpace.Roots == null)
            {
                return;
            }

            var commRoot = AddressSpace.Roots.FirstOrDefault(r => r.IsType(_communicationRootId));
            if (commRoot == null)
            {
                return;
            }

            var folder = commRoot.Children().FirstOrDefault(o => o.Definition.ID == (int) ObjectConsts.LogSettings);
            if (folder != null)
            {
                folder.Set(PropertyType.LogSources, Path.Combine(PluginsLogsPath, Settings.Default.ValneviaDrvLogsFolder));
            }

            var plugins = commRoot.ChildrenOfType(default(ObjectType));
            foreach (var plugin in plugins)
            {
                plugin.Set(PropertyType.LogSources, Path.Combine(PluginsLogsPath, Settings.Default.ValneviaDrvLogsFolder));
            }
        }

        /// <summary>
        /// The plugins folder lies beside the assembly holding this class, under the name given in
        /// settings.
        /// </summary>
        private string GetPluginsSearchPath()
        {
            var location = Assembly.GetExecutingAssembly().Location;
            return Path.Combine(Path.GetDirectoryName(location), Settings.Default.PluginsFolder);
        }

        private string GetPluginsLogsPath()
        {
            // Gives a per-application folder under the shared documents folder, for example
            // "...\VALNEVIA\Logs\<entry exe name>\Plugins".
            // A host without an entry assembly (the miner started in another program's domain) names
            // the folder after this library.
            string logfileBaseName = Path.GetFileNameWithoutExtension((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "VALNEVIA", "Logs", logfileBaseName, "Plugins");
        }

        /// <summary>
        /// Exceptions from subscribers are logged and swallowed, so a failing handler does not
        /// interrupt Start or Stop midway.
        /// </summary>
        private void NotifyStateChanged()
        {
            try
            {
                if (StateChanged != null)
                {
                    new MinerStateChangedArgs(_state).Raise(this, ref StateChanged);
                }
            }
            catch (Exception e)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error(e, "Сбой при выдаче состояния подсистемы сбора");
                }
            }
        }

        /// <summary>
        /// Drops everything up to and including the first dot, for example "Root.Channel.Agent"
        /// becomes "Channel.Agent". A name with no dot gives IndexOf -1, so nothing is removed.
        /// </summary>
        private static string RemoveHighPart(string name)
        {
            return name.Remove(0, name.IndexOf('.') + 1);
        }

        private void OnEventsRecieved(object sender, ObjectEventsArgsEx e)
        {
            if (_logger.IsTraceEnabled)
            {
                foreach (var evt in e.Events)
                {
                    _logger.Trace(string.Format("Получено событие от объекта '{0}': тип: '{1}', данные: {2}, метка времени: {3} (utc), время получения: {4} (utc)",
                        RemoveHighPart(evt.Source.FullName()),
                        evt.EventObjectType.Name,
                        evt.Value,
                        evt.TimeEvent,
                        evt.TimeReceipt));
                }
            }

            // Without an event storage the events are only traced.
            if (_eventStorage == null)
            {
                return;
            }

            // Events are re-pointed from the agent to its device before storage. This changes the
            // event objects themselves (taken once, as e.Events makes new ones on each pass), so the
            // trace above must run first to show the agent name.
            var events = e.Events.ToList();
            foreach (var evt in events)
            {
                evt.Source = evt.Source.GetDevice();
            }
            _eventStorage.PutEvents(events);
        }

        /// <summary>
        /// An agent counts as bad when GetDevice finds no device for it.
        /// </summary>
        private bool IsBad(IObjectBase agent)
        {
            //если нет ссылки на прибор 
            return agent.GetDevice () == null;
        }

        /// <summary>
        /// Takes the lock so the membership test is consistent with CheckAgentObject's additions.
        /// </summary>
        private bool IsBadAndNew(IObjectBase agent)
        {
            lock (_badAgents)
                return IsBad(agent) && !_badAgents.Contains(agent);
        }

        /// <summary>
        /// Traces each measure, journals new agents without a device, then stores the rest under
        /// their device's id.
        /// </summary>
        private void OnMeasuresRecieved(object sender, MeasuresArgsEx e)
        {
            if (_logger.IsTraceEnabled)
            {
                foreach (Grid.Measures.ObjectMeasure measure in e.Measures)
                {
                    _logger.Trace(string.Format("Получено измерение от объекта '{0}': тип: {1}, значение: {2}, вид: {3}, усреднение: {4}, метка времени: {5} (utc), достоверность: {6}, источник: {7}, время начала: {8} (utc)",
                        RemoveHighPart(measure.Object.FullName()),
                        measure.Measure.Type,
                        measure.Measure.Value,
                        measure.Measure.ValueInterpretation,
                        measure.Measure.IntervalType,
                        measure.Measure.TimeEnd,
                        measure.Measure.Validity,
                        measure.Measure.Source,
                        measure.Measure.TimeBegin));
                }
            }

            //записываем в журнал агентов, по которым не можем получить/записать измерение (них привязка не к прибору, а к нечему - но это странно и часто выводится в "мусор")
            CheckAgentObject(e);

            // Measures from bad agents are filtered out first, so GetDevice() below is not null.
            // For example, a measure from an agent whose device has Id 42 is stored with IdObject
            // 42.
            MeteringStorage.PutMeterings(
                                        e.Measures.Where(m=>!IsBad(m.Object))
                                        .Select(m =>
                                                        new Metering
                                                        {
                                                            Channel =
                                                                new ChannelDescription(m.Measure.Type, m.Measure.IntervalType,
                                                                                       m.Measure.ValueInterpretation),
                                                            IdObject = m.Object.GetDevice().Id,
                                                            Status = m.Measure.Validity,
                                                            TimeBegin = m.Measure.TimeBegin,
                                                            TimeEnd = m.Measure.TimeEnd,
                                                            Value = m.Measure.Value
                                                        }
                                            ));
        }

        /// <summary>
        /// The Where is evaluated lazily per item, so an agent repeated in one batch is added on
        /// its first pass and filtered on the next, giving one journal entry.
        /// </summary>
        private void CheckAgentObject(MeasuresArgsEx e)
        {
            //Пишем в журнал агентов, от которых получили измерения без привязки к прибору (обычно это не нормально, что привязки нет)
            foreach (var agent in e.Measures.Where(m => IsBad(m.Object) && !_badAgents.Contains(m.Object)).Select(m => m.Object))
            {
                lock (_badAgents)
                {
                    _badAgents.Add(agent);
                }
                JournalWriter.Put(ModuleName, Code.InvalidExecutionElement, Resources.Object, agent.FullName());
            }
        }

        /// <summary>
        /// Each channel's scanner uses that channel's sandbox connection as its command and data
        /// source, with the configured scanning period.
        /// </summary>
        private DeviceScanner CreateDeviceScanner(IObjectBase channel)
        {
            var connection = _sandboxConnections.GetConnectionByChannelId(channel.Id);
            DeviceScanner scanner = new DeviceScanner(channel, ObjectConsts.Device, connection, connection, connection.AddressSpace as ISynchronizable, Settings.Default.DeviceScanningPeriod);
            scanner.NewDevicesDetected += OnNewDevicesDetected;
            return scanner;
        }

        /// <summary>
        /// Re-raises the scanner's event with this miner as the sender, doing nothing when no one
        /// subscribed.
        /// </summary>
        private void OnNewDevicesDetected(object sender, NewDevicesArgs e)
        {
            if (NewDevicesDetected == null)
            {
                return;
            }

            e.Raise(this, ref NewDevicesDetected);
        }

        /// <summary>
        /// Runs on a pool task from OnLinkRemoved, so exceptions are logged here because no caller
        /// observes the task. The number lists are re-read for each channel.
        /// </summary>
        private void CheckAndFixSystemParametersLinks()
        {
            try
            {
                foreach (var channel in GetChannels())
                {
                    CheckAndFixSystemParametersLinks(channel, GetTimeSyncParamsNumbers(), GetQueryParamsNumbers());
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Only agents that are direct children of the channel are checked, and a number of 0 means
        /// the default, so it is not validated.
        /// </summary>
        private void CheckAndFixSystemParametersLinks(IObjectBase channel, int[] timeSyncParamsNumbers, int[] queryParamsNumbers)
        {
            foreach (var agent in channel.Children().Where(c => c.IsAgent()))
            {
                if (agent.Get<int>(PropertyType.TimeSynchronizationParamsNumber, 0) != 0)
                {
                    CheckAndFixTimeSyncParamsLink(agent, timeSyncParamsNumbers);
                }

                if (agent.Get<int>(PropertyType.QueryParamsNumber, 0) != 0)
                {
                    CheckAndFixQueryParamsLink(agent, queryParamsNumbers);
                }
            }
        }

        /// <summary>
        /// An unknown number is logged and reset to 0, the default. For example, an agent pointing
        /// to 7 when the list is {1, 2} gets 0.
        /// </summary>
        private void CheckAndFixQueryParamsLink(IObjectBase agent, int[] queryParamsNumbers)
        {
            if (!queryParamsNumbers.Contains(agent.Get<int>(PropertyType.QueryParamsNumber, 0)))
            {
                _logger.Error(string.Format("Объект '{0}' ссылается на неизвестную конфигурацию опроса с номером {1}. Конфигурация заменена на умолчание", agent.FullName(), agent.Get<int>(PropertyType.QueryParamsNumber, 0)));
                agent.Set(PropertyType.QueryParamsNumber, 0);
            }
        }

        private void CheckAndFixTimeSyncParamsLink(IObjectBase agent, int[] timeSyncParamsNumbers)
        {
            if (!timeSyncParamsNumbers.Contains(agent.Get<int>(PropertyType.TimeSynchronizationParamsNumber, 0)))
            {
                _logger.Error(string.Format("Объект '{0}' ссылается на неизвестную конфигурацию коррекции времени с номером {1}. Конфигурация заменена на умолчание", agent.FullName(), agent.Get<int>(PropertyType.TimeSynchronizationParamsNumber, 0)));
                agent.Set(PropertyType.TimeSynchronizationParamsNumber, 0);
            }
        }

        /// <summary>
        /// Any missing level returns new int[1], that is {0}. Every nonzero reference is then
        /// unknown and is reset to the default.
        /// </summary>
        private int[] GetQueryParamsNumbers()
        {
            var root = AddressSpace.Root(ObjectConsts.System_lib);
            if (root == null)
            {
                return new int[1];
            }

            var initParams = root.ChildrenOfType(ObjectConsts.DBInitParams).FirstOrDefault();
            if (initParams == null)
            {
                return new int[1];
            }

            var queryParams = initParams.ChildrenOfType(ObjectConsts.AutomaticQueryParamsFolder).FirstOrDefault();

            if (queryParams == null)
            {
                return new int[1];
            }

            // Children without a Number property give 0, which matches the default and adds no
            // real entry.
            return queryParams.Children().Select(c => c.Get<int>(PropertyType.Number, 0)).ToArray();
        }

        /// <summary>
        /// Same lookup as GetQueryParamsNumbers but in the time synchronization folder, with the
        /// same {0} result when any level is missing.
        /// </summary>
        private int[] GetTimeSyncParamsNumbers()
        {
            var root = AddressSpace.Root(ObjectConsts.System_lib);
            if (root == null)
            {
                return new int[1];
            }

            var initParams = root.ChildrenOfType(ObjectConsts.DBInitParams).FirstOrDefault();
            if (initParams == null)
            {
                return new int[1];
            }

            var syncParams = initParams.ChildrenOfType(ObjectConsts.TimeSyncParamsExtFolder).FirstOrDefault();
            if (syncParams == null)
            {
                return new int[1];
            }

            return syncParams.Children().Select(c => c.Get<int>(PropertyType.Number, 0)).ToArray();
        }

        /// <summary>
        /// Raised by the sandbox connections for a channel created while running. It always gets a
        /// regular device scanner, added under _guard.
        /// </summary>
        private void OnChannelAdded(object sender, ChannelEventArgs e)
        {
            _logger.Info("Создан новый канал связи, запускаем сканер сети для него...");
            var deviceScanner = CreateDeviceScanner(e.ChannelObj);
            lock (_guard)
            {
                _deviceScanners.Add(deviceScanner);
            }
        }

        /// <summary>
        /// проверяет удаление объекта - ссылки на параметры системы использующегося в опросе или синхронизации
        /// и удаляет ссылку из агента 
        /// </summary>
        private void OnLinkRemoved(object sender, LinkBaseRemovedEventArg e)
        {
            // Reacts only to links from a time sync or automatic query parameters folder to a read
            // object. Those are the removals that can leave agents pointing at a parameter number
            // that is gone.
            if (((e.Link.To.Is(ObjectConsts.CanRead) && e.Link.From.Is(ObjectConsts.TimeSyncParamsExtFolder))) ||
                ((e.Link.To.Is(ObjectConsts.AutomaticCanRead) && e.Link.From.Is(ObjectConsts.AutomaticQueryParamsFolder))))
            {
                _logger.Info("Запускаем продеруру проверки ссылок на объекты параметров системы");
                // The check runs on the pool, so the link removal handler returns without waiting
                // for the whole address space to be scanned.
                Task.Factory.StartNew(CheckAndFixSystemParametersLinks);
            }
        }

        /// <summary>
        /// Finds the relation in the source's definition whose object matches the target's
        /// definition id, and returns false when there is none.
        /// </summary>
        private bool IsOpcLink(ILinkBase link)
        {
            var relation = link.From.Definition.Relations.FirstOrDefault(r => r.Object.ID == link.To.Definition.ID);
            if (relation == null)
            {
                return false;
            }

            return relation.ForOPC;
        }
    }
}
