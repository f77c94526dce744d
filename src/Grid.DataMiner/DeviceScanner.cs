using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Grid;
using Grid.Commands;
using NLog;
using Sandbox;
using Thread.Utils;

// ReSharper disable SuggestUseVarKeywordEvident

namespace Grid.DataMiner
{
    /// <summary>
    /// Scans the communicators of one channel and turns their network maps into device agents.
    /// Events are raised on worker threads, so handlers must not assume the caller's thread.
    /// </summary>
    public class DeviceScanner : IDisposable, IDeviceScanner
    {
        public SandboxConnectionEx SandboxConnection { get; private set; }

        private bool _disposed;
        private readonly object _guard;

        private readonly ISynchronizable _addressSpaceSync;
        private readonly Logger _logger;
        private readonly ICommandManager _commandManager;
        private readonly HashSet<int> _scanCommandIds;
        private readonly ObjectConsts _mapSourceObjectType;
        private readonly int _scanPeriod;

        private Dictionary<IObjectBase, NetMap> _netMaps = new Dictionary<IObjectBase, NetMap>();

        /// <summary>
        /// The default scan period of 3600000 ms is one hour. Scanning starts on a worker thread
        /// before the constructor returns, so events can fire as soon as subscribers attach.
        /// </summary>
        public DeviceScanner(
            IObjectBase channel,
            ObjectConsts mapSourceType,
            SandboxConnectionEx sandboxConnection,
            ICommandManager commandManager,
            ISynchronizable addressSpaceSync,
            int scanPeriod = 3600000)
        {
            Channel = channel;
            _mapSourceObjectType = mapSourceType;
            SandboxConnection = sandboxConnection;

            _commandManager = commandManager;
            _commandManager.CommandCompleted += OnCommandCompleted;
            SandboxConnection.SandboxRestarted += OnSandboxRestarted;

            _scanCommandIds = new HashSet<int>();
            _guard = new object();
            _addressSpaceSync = addressSpaceSync;
            _logger = NLog.LogManager.GetCurrentClassLogger();
            _scanPeriod = scanPeriod;

            //  При создании объекта сразу запускаем сканирование устройств
            Task.Factory.StartNew(StartScanning);
        }

        /// <summary>
        /// A sandbox restart re-queues scan commands for every communicator on the channel.
        /// StartScanning also re-attaches the link handler.
        /// </summary>
        private void OnSandboxRestarted(object sender, EventArgs e)
        {
            StartScanning();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public event EventHandler<NewDevicesArgs> NewDevicesDetected;

        public event EventHandler<NewNetmapProcessedArgs> NewNetmapProcessed;

        public IObjectBase Channel { get; set; }

        public Dictionary<IObjectBase, NetMap> NetMaps
        {
            get { return _netMaps; }
            set { _netMaps = value; }
        }

        /// <summary>
        /// Reacts only to a virtual communicator newly subordinated to this scanner's own channel,
        /// so a communicator added later still gets a scan command.
        /// </summary>
        private void OnLinkCreated(object sender, LinkBaseCreatedEventArg e)
        {
            if (e.Link.Relation != Relation.Subordination) return;
            if (e.Link.To.Definition.ID != (int)ObjectConsts.Logical_Virtual_Communicator) return;
            if (!e.Link.From.IsLogicalChannel()) return;
            if (e.Link.From != Channel) return;

            // The wait loop has no limit. If OpcObject never appears, the task keeps polling every
            // second, even after Dispose.
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(1000);
                //  Ждем, когда появится OpcObject. 
                while (e.Link.To.OpcObject == null)
                {
                    System.Threading.Thread.Sleep(1000);
                }

                // The disposed check sits under the same lock as Dispose, so no command is queued
                // after Dispose has finished.
                lock (_guard)
                {
                    if (_disposed) return;

                    PushScanCommand(e.Link.To);
                }
            });
        }

        /// <summary>
        /// Постановка команды сканирования сети на коммуникатор
        /// </summary>
        /// <param name="communicator">Коммуникатор</param>
        private void PushScanCommand(IObjectBase communicator)
        {
            try
            {
                //  Создаем команду на сканирование сети
                IObjectCommand scanCommand = ObjectCommandFactory.Create(
                    SandboxConnection.AddressSpace,
                    communicator,
                    CommandType.Scan);
                // The command is periodic, so one push keeps the communicator rescanning every
                // _scanPeriod milliseconds.
                scanCommand.SetPeriod(_scanPeriod);

                //  Ставим команду в очередь
                _commandManager.PushCommand(scanCommand);
            }
            catch (Exception ex)
            {
                // A failure for one communicator is logged and swallowed, so StartScanning still
                // goes on to the remaining communicators.
                _logger.Error(ex, string.Format("Сбой при выполнении постановки команды сканирования сети " +
                    "для объекта {0}", communicator.FullName()));
            }
        }

        /// <summary>
        /// Only the first explicit call does anything. Unsubscribing under _guard lets a pending
        /// link task see _disposed and stop.
        /// </summary>
        private void Dispose(bool disposing)
        {
            lock (_guard)
            {
                if (_disposed) return;
                if (!disposing) return;
                _disposed = true;

                _commandManager.CommandCompleted -= OnCommandCompleted;
                SandboxConnection.SandboxRestarted -= OnSandboxRestarted;
                SandboxConnection.AddressSpace.LinkCreated -= OnLinkCreated;
            }
        }

        /// <summary>
        /// Filters on command type and on the logical channel, since the command manager may be
        /// shared by several scanners. Processing moves off the event thread.
        /// </summary>
        private void OnCommandCompleted(object sender, CommandCompletedEventArgs e)
        {
            if (e.Command.Type != CommandType.Scan) return;
            //  Проверяем, наш ли это канал
            var ch = GetChannel(e.Command.Object);
            if (Channel != ch) return;

            Task.Factory.StartNew(() => ProcessCommandResult(e.Command));
        }

        private IObjectBase GetChannel(IObjectBase deviceScannerAgent)
        {
            return deviceScannerAgent.GetLogicalChannel();
        }

        /// <summary>
        /// Обработка результатов выполнения команды
        /// </summary>
        /// <param name="command">Заавершенная команда</param>
        private void ProcessCommandResult(IObjectCommand command)
        {
            // Exceptions are logged here, because nothing observes the task that runs this method.
            try
            {
                //  Пропускаем ошибочные команды
                if (command.Result != CommandResult.Complete && command.Result != CommandResult.Timeout)
                {
                    if (_logger.IsErrorEnabled)
                    {
                        _logger.Error(
                            string.Format("Результат команды сканирования сети для " +
                                          "'{0}' пропущен, тип: {1}, статус: {2}",
                                command.Object.FullName(),
                                command.Type,
                                command.Result));
                    }
                    return;
                }

                //  Обрабатываем результаты выполнения команды
                switch (command.Type)
                {
                    case CommandType.Scan:
                        ProcessNetMapCommand(command);
                        break;
                }
            }
            catch (Exception ex)
            {
                if (_logger.IsErrorEnabled) _logger.Error(ex, "Сбой при обработке результата команды");
            }
        }

        /// <summary>
        /// Разбор результатов команды получения сетевой карты.
        /// Добавляет все найденные устройства в АП.
        /// </summary>
        /// <param name="command">Полученная команда с результатми</param>
        private void ProcessNetMapCommand(IObjectCommand command)
        {
            //  Извлекаем из полученной команды сетевую карту
            var netMapContent = command.ResultData.Get(PropertyType.Scan, string.Empty);
            if (_logger.IsTraceEnabled)
                _logger.Trace(string.Format("Получена карта сети от устройства '{0}': \r\n{1}", command.Object.FullName(), netMapContent));
            // An empty map stops processing, so the stored maps, the agents and the events are all
            // left unchanged.
            if (string.IsNullOrEmpty(netMapContent)) return;

            // The owner can be null. The map is then not written to device properties.
            var ownerDevice = command.Object.DeviceForAgent();

            //  Установка свойства сетевой карты устройства
            if (ownerDevice != null)
            {
                var netMapDevice = ownerDevice.Children(Relation.Subordination)
                    .FirstOrDefault(ch => ch.CheckTag((TagID) TagConsts.NetMapObject));
                if (netMapDevice != null)
                {
                    netMapDevice[PropertyType.Scan]
                    ?.Set(PropertyType.Scan, Encoding.UTF8.GetBytes(netMapContent), DateTime.Now,
                            command.Result == CommandResult.Complete ? Quality.Good : Quality.Bad);
                }

                var commDevice = ownerDevice.Children(Relation.Subordination)
                    .FirstOrDefault(ch => ch.CheckTag((TagID)TagConsts.CommMap));
                if (commDevice != null)
                {
                    commDevice[PropertyType.Scan]
                    ?.Set(PropertyType.Scan, Encoding.UTF8.GetBytes(netMapContent), DateTime.Now,
                            command.Result == CommandResult.Complete ? Quality.Good : Quality.Bad);
                }
            }

            // Only the latest map per owner device (the map's source when it has none, as a mobile
            // channel's coordinator) is kept. A new map replaces the old one.
            var netmap = new NetMap(netMapContent);
            NetMaps[ownerDevice ?? command.Object] = netmap;

            //  Проверяем настройку, нужно ли выполнять обработку карты сети
            if (!command.Object.Get(PropertyType.DetectNewDevices, true)) return;

            var channel = GetChannel(command.Object);

            var newDevices = new HashSet<IObjectBase>();

            // The upgradeable read lock lets AddIfNewOrUpdate take the write lock for each device
            // without releasing the read. deviceAgents is shared by all three passes, so a device
            // added in one pass is matched as existing in the next.
            using (new UpgradeableReadSync(_addressSpaceSync))
            {
                //  Получаем агенты имеющихся в АП устройств
                IList<IObjectBase> deviceAgents = GetDevicesAgents(channel);

                //  Обработка информации об устройствах на PLC
                var devicesOnPlc = ProcessDevicesMap(command.Object, netmap.DevicesOnPlc, channel, deviceAgents)
                    .ToList();
                //  Обработка информации об устройствах на ZigBee
                var devicesOnZigBee = ProcessDevicesMap(command.Object, netmap.DevicesOnZigBee, channel, deviceAgents)
                    .ToList();
                //  Обработка информации об устройствах на радио
                var devicesOnRf = ProcessDevicesMap(command.Object, netmap.DevicesOnRf, channel, deviceAgents)
                    .ToList();

                newDevices.UnionWith(devicesOnPlc);
                newDevices.UnionWith(devicesOnZigBee);
                newDevices.UnionWith(devicesOnRf);
            }

            // The event is raised only when at least one real device was added.
            if (newDevices.Any(member => member != null) &&
                NewDevicesDetected != null)
            {
                new NewDevicesArgs(channel, newDevices).Raise(this, ref NewDevicesDetected);
            }

            if (NewNetmapProcessed != null)
            {
                new NewNetmapProcessedArgs(channel, netmap).Raise(this, ref NewNetmapProcessed);
            }
        }

        /// <summary>
        /// Обработка информации о найденных устройствах на основании карты сети, 
        /// добавление в АП или обновление найденных устройств.
        /// </summary>
        /// <param name="mapSourceAgent">Устройст с результатами карты сети или агент такого устройства</param>
        /// <param name="devicesInfo">Список устройств</param>
        /// <param name="channel">Канал</param>
        /// <param name="deviceAgents">Список уже имеющихся в АП устройств</param>
        /// <returns>Список новых устройст</returns>
        private IEnumerable<IObjectBase> ProcessDevicesMap(
            IObjectBase mapSourceAgent,
            IEnumerable<NetMap.Device> devicesInfo,
            IObjectBase channel, IList<IObjectBase> deviceAgents)
        {
            var result = new List<IObjectBase>();

            foreach (var deviceInfo in devicesInfo)
            {
                var newDevice = AddIfNewOrUpdate(mapSourceAgent, deviceInfo, channel, deviceAgents);
                if (newDevice != null) result.Add(newDevice);
            }
            return result;
        }

        /// <summary>
        /// Добавление устройства в АП, если его уже нет или обновление информации у устройства, если уже есть
        /// </summary>
        /// <param name="mapSourceAgent">Устройст с результатами карты сети или агент такого устройства</param>
        /// <param name="deviceInfo">Информация об устройстве на основании карты сети</param>
        /// <param name="channel">Канал</param>
        /// <param name="deviceAgents">Список уже имеющихся в АП устройств</param>
        /// <returns>Добавленный агент устройства или null, если устройство уже имеется в АП</returns>
        private IObjectBase AddIfNewOrUpdate(
            IObjectBase mapSourceAgent, 
            NetMap.Device deviceInfo, 
            IObjectBase channel, 
            IList<IObjectBase> deviceAgents)
        {
            //  Пропускаем несвязанные  и отсутствующие устройства
            if (deviceInfo.CommunicationQuality != NetMap.CommunicationQuality.CommunicatesPassively &&
                deviceInfo.CommunicationQuality != NetMap.CommunicationQuality.CommunicatesActively ||
                deviceInfo.Id == NetMap.GoneId) return null;

            //  Проверяем, не обновили ли мы информацию о данном устройстве
            if (UpdateAgent(mapSourceAgent, deviceInfo, deviceAgents)) return null;

            //  Проверяем, существует ли устройство с таким типом
            if (SandboxConnection.AddressSpace.Dictionary.GetObjectByID(deviceInfo.Type) == null)
            {
                if (_logger.IsErrorEnabled)
                    _logger.Error(string.Format(
                        "В справочнике не найден тип устройства '{0}'. " +
                        "Источник: '{1}', серийный номер: {2}, сетевой адрес: {3}.",
                        deviceInfo.Type,
                        mapSourceAgent.FullName(),
                        deviceInfo.SerialNumber,
                        deviceInfo.Address));
                return null;
            }

            //  Проверяем устройство на невалидность
            if (deviceInfo.Type == 0) return null;

            IObjectBase device;

            // Each new device takes the write lock separately. IsNew marks it for later handling
            // by subscribers.
            using (new WriteSync(_addressSpaceSync))
            {
                //  Добавляем объект устройства
                device = SandboxConnection.AddressSpace.AddObject(channel, deviceInfo.Type);
                device.Name = deviceInfo.SerialNumber;

                device.Set(PropertyType.SerialNumber, deviceInfo.SerialNumber);
                device.Set(PropertyType.NetworkAddress, deviceInfo.Address);
                device.Set(PropertyType.WayToScan, mapSourceAgent.Get(PropertyType.WayToScan, string.Empty));
                device.Set(PropertyType.Active, true);
                device.Set(PropertyType.IsNew, true);

                // Added to the shared list so that a second entry with the same type and serial in
                // the same map updates this device instead of creating a duplicate.
                deviceAgents.Add(device);
            }

            return device;
        }

        /// <summary>
        /// Обновление информации об агенте, если агент со схожей информацией уже имеется в АП
        /// </summary>
        /// <param name="communicator">Устройст с результатами карты сети или агент такого устройства</param>
        /// <param name="deviceInfo">Информация о найденном устройстве</param>
        /// <param name="deviceAgents">Список имеющихся в АП устройств</param>
        /// <returns>true - если агент со схожей информацией уже имеется в АП</returns>
        private bool UpdateAgent(
            IObjectBase communicator,
            NetMap.Device deviceInfo,
            IEnumerable<IObjectBase> deviceAgents)
        {
            foreach (IObjectBase agent in deviceAgents)
            {
                IObjectBase device = agent.DeviceForAgent();
                // An agent without its device cannot be matched. It is logged and skipped.
                if (device == null)
                {
                    _logger.Error("Обнаружен агент устройства без самого устройства: " + agent.FullName());
                    continue;
                }

                if (device.Definition.ID != deviceInfo.Type) continue;
                if (agent.Get(PropertyType.SerialNumber, string.Empty).TrimStart(new[] {' ', '0'}) != deviceInfo.SerialNumber.TrimStart(new[] {' ', '0'})) continue;
                agent.Set(PropertyType.NetworkAddress, deviceInfo.Address);
                agent.Set(PropertyType.WayToScan, communicator.Get(PropertyType.WayToScan, string.Empty));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Получение списка агентов устройств для канала
        /// </summary>
        /// <param name="channel">Канал</param>
        /// <returns>Список агентов устройств</returns>
        private IList<IObjectBase> GetDevicesAgents(IObjectBase channel)
        {
            // Only direct subordinates whose definition is an agent type are counted as existing
            // devices.
            return channel
                .Children(Relation.Subordination)
                .Where(o => o.Definition.IsAgent())
                .ToList();
        }
        /// <summary>
        /// Запуск системы обнаружения новых устройств:
        /// <ul>
        /// <li>ищет объект со сканирующим устройством на канал</li>
        /// <li>при каждом его появлении–посылает команду на сканирование сети</li>
        /// <li>при получении команды сканирования парсит её и создаёт новые устройства в АП</li>
        /// </ul>
        /// </summary>
        public void StartScanning()
        {
            // Runs from the constructor task and on every sandbox restart, so concurrent runs can
            // happen. Each run queues scan commands again.
            var logger = NLog.LogManager.GetCurrentClassLogger();
            try
            {
                using (new UpgradeableReadSync(_addressSpaceSync))
                {
                    var sw = new Stopwatch();
                    sw.Start();
                    logger.Trace("Запуск системы обнаружения новых устройств...");

                    var sw2 = new Stopwatch();
                    sw2.Start();
                    logger.Trace("Поиск объектов коммуникаторов...");

                    var communicators = Channel.ChildrenOfType(_mapSourceObjectType);

                    logger.Trace(string.Format("Поиск объектов коммуникаторов для канала {0} завершен за {1} мс",
                        Channel.Name, sw2.ElapsedMilliseconds));

                    sw2.Restart();

                    logger.Trace("Постановка команды сканирования карты сети в очередь...");

                    foreach (IObjectBase communicator in communicators)
                    {
                        PushScanCommand(communicator);
                    }

                    logger.Trace(string.Format("Постановка команды сканирования карты сети в очередь завершена за {0} мс",
                        sw2.ElapsedMilliseconds));

                    logger.Trace(string.Format("Запуск системы обнаружения новых устройств завершен за {0} мс", sw.ElapsedMilliseconds));

                    // Removing the handler before adding it keeps exactly one subscription across
                    // repeated starts.
                    SandboxConnection.AddressSpace.LinkCreated -= OnLinkCreated;
                    SandboxConnection.AddressSpace.LinkCreated += OnLinkCreated;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Ошибка при запуске сканера устройств");
            }
        }
    }
}
