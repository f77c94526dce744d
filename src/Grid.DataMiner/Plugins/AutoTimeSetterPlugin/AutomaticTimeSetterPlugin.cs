using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Grid.Commands;
using Grid.Measures;
using NLog;
using Thread.Utils;

namespace Grid.DataMiner.Plugins.AutoTimeSetterPlugin
{
    /// <summary>
    /// Плагин для автоматической установки времени на оборудовании
    /// При поступлении показаний, в которых разница времени устройства превышает значение из настроек (MinTimeDifferenceForCorrectionInSeconds),
    /// с устройства запрашивается время, после чего выполняется установка времени на устройстве и информационный опрос
    /// </summary>
    public class AutomaticTimeSetterPlugin : IPlugin
    {
        #region fields

        /// <summary>
        /// Флаг, обозначающий, что плагин был запущен.
        /// </summary>
        private bool _started = false;

        /// <summary>
        /// Используйте, чтобы лочиться на объекте при операциях чтения/записи других полей - чтобы избежать состояния гонок
        /// </summary>
        private readonly object _guard = new object();

        /// <summary>
        /// Используйте этот объект для ведения лога с помощью NLog
        /// </summary>
        private Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// used for measuring data saving
        /// </summary>
        private IMeteringsStorage _storage;

        /// <summary>
        /// used for device settings properties
        /// </summary>
        private IAddressSpace _space;

        /// <summary>
        /// Для синхронизации доступа к адресному пространству
        /// </summary>
        private ISynchronizable _spaceSync;

        /// <summary>
        /// Используется для отправки команд объектам
        /// </summary>
        private ICommandManager _commandManager;

        /// <summary>
        /// Хранит указатели на устройства, на которые в абстрактный момент может выполнятся установка времени, используется для исключения событий одновременной установки времени
        /// </summary>
        private HashSet<int> _devicesToSetTime;

        /// <summary>
        /// Очередь команд для устройств. Формирование и обработка команд идет синхронно
        /// </summary>
        private Queue<Action> _commandsQueue;

        /// <summary>
        /// Очередь комманд completed
        /// </summary>
        private Queue<Action> _callbackQueue;

        /// <summary>
        /// Генерит комманды для устройств
        /// </summary>
        private Task _processCommands;

        /// <summary>
        /// Обрабатывает колбэки для комманд устройств
        /// </summary>
        private Task _processCallbacks;

        /// <summary>
        /// Используется для блокировки событий добавления и удаления обработчика запуска установки времени для устройств
        /// </summary>
        private readonly object _addDeleteHandleGuard;

        /// <summary>
        /// Лочка для доступа к очереди комманд
        /// </summary>
        private readonly object _callCommandQueueGuard;

        /// <summary>
        /// Лочка для доступа к очереди колбэков
        /// </summary>
        private readonly object _callCallbackQueueGuard;

        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        public AutomaticTimeSetterPlugin(IMeteringsStorage storage, IAddressSpace space, ISynchronizable spaceSync, ICommandManager commandManager)
        {
            if (storage == null)
                throw new ArgumentNullException("storage");
            if (space == null)
                throw new ArgumentNullException("space");
            if (spaceSync == null)
                throw new ArgumentNullException("spaceSync");
            if (commandManager == null)
                throw new ArgumentNullException("commandManager");

            _storage = storage;
            _space = space;
            _spaceSync = spaceSync;
            _commandManager = commandManager;
            _callCommandQueueGuard = new object();
            _callCallbackQueueGuard = new object();
            _addDeleteHandleGuard = new object();
        }

        #region IPlugin

        /// <summary>
        /// Asynchronous plugin start.
        /// </summary>
        /// <returns>Task, that is done when plugin is started.</returns>
        public Task StartAsync()
        {
            return Task.Factory.StartNew(Start);
        }

        /// <summary>
        /// Asynchronous plugin stop.
        /// </summary>
        /// <returns>Task, that is done when plugin is stopped.</returns>
        public Task StopAsync()
        {
            return Task.Factory.StartNew(Stop);
        }

        /// <summary>
        /// Запускает плагин. Синхронная реализация.
        /// </summary>
        private void Start()
        {
            lock (_guard)
            {
                // If the setting is off, Start returns at once and the queues are never created;
                // the event is then not subscribed, so the queue methods are never reached.
                if (!Properties.Settings.Default.AutomaticSettingTime)
                {
                    _started = false;
                    return;
                }
                if (_started)
                    return;

                _logger.Trace("Запуск подсистемы автоматической установки времени...");

                try
                {
                    // The collections are built fresh on each start, so device marks left over
                    // from before a stop are dropped.
                    _devicesToSetTime = new HashSet<int>();
                    _commandsQueue = new Queue<Action>();
                    _callbackQueue = new Queue<Action>();

                    // подписываемся на событие появления новых показаний
                    _storage.MeteringsAdded += Storage_MeteringsAdded;

                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Сбой при запуске подсистемы автоматической установки времени");
                }

                _logger.Trace("Запуск подсистемы автоматической установки времени завершен.");
                // _started becomes true even if the subscription failed, so Stop can still run and
                // unsubscribe.
                _started = true;
            }
        }

        /// <summary>
        /// Останавливает плагин. Синхронная реализация.
        /// </summary>
        private void Stop()
        {
            lock (_guard)
            {
                if (!_started)
                    return;

                _logger.Trace("остановка подсистемы автоматической установки времени...");

                try
                {
                    // Commands and callbacks already queued or in flight still run after the
                    // handler is removed.
                    _storage.MeteringsAdded -= Storage_MeteringsAdded;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Сбой при остановке подсистемы автоматической установки времени");
                }

                _logger.Trace("Остановка подсистемы автоматической установки времени завершена.");
                _started = false;
            }
        }
        #endregion

        /// <summary>
        /// Событие появления значений со счётчиков, производит проверку времени на устройствах и устанавливает время, если расхождение больше указанных пользователем значений
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Storage_MeteringsAdded(object sender, MeteringsAddedArgs e)
        {
            /*При рецепте данных с устройства, считывается таймштамп, если возникает разносоть в таймштампе, нужно
             * для этого устройства выполнить установку таймштампа*/

            //encapsulate devices to set time code
            var devices = e.Meterings.Where(m =>
            {
                //check metering type
                if (m.Type == Measures.Type.PowerSM230PlusMSL ||
                    m.Type == Measures.Type.PowerSM230LNB)
                    //Calculate difference between device part and current time
                    //if difference is bigger than setting - add this device to device collection
                    if (CheckTypeOfDevice(m.IdObject))
                        return CheckDiffTimeMetering(m);
                return false;
            }).Select(d => _space.ObjectById(d.IdObject));

            foreach (var device in devices)
            {
                var objectAgent = device.AgentForDevice();
                if (objectAgent == null)
                    continue;

                //Check is setting in progress by handle
                if (IndicateStartSetingTimeToDevice(objectAgent.Handle))
                {
                    _logger.Trace(string.Format("На устройстве {0} необходимо установить время", objectAgent.Name));
                    AddCommand(() => GetTimeFromDevice(objectAgent));
                }
            }
        }

        /// <summary>
        /// Проверяет таймштамп полученного измерения на разницу с серверным временем
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        private bool CheckDiffTimeMetering(Metering m)
        {
            if (!m.Value.HasValue)
                return false;

            // Only negative values count; the value is divided by 1000 before comparing with the
            // setting in seconds. For example, -45000 gives 45, which passes when the minimum is
            // 30.
            return m.Value < 0 && Math.Abs(m.Value.Value) / 1000 >= Properties.Settings.Default.MinTimeDifferenceForCorrectionInSeconds;
        }

        /// <summary>
        /// Проверяем, что устройство нам подходит, если отбирать и далее по типу устройства, то может возникнуть проблема:
        /// Когда устройство уже существует в системе, тогда запрос на измерения идет мимо драйвера, для устройств, у которых еще не так был один опрос, делаем проверку по типу устройства, чтоб не делать левые запросы
        /// Возможно вызов этого метода будет неэффективным
        /// </summary>
        /// <param name="idDevice">id устройства, для которого производится особенная обработка</param>
        private bool CheckTypeOfDevice(int idDevice)
        {
            var device = _space.ObjectById(idDevice);

            // The object is checked for the SPODES2, SPODES3, SPODES2M5 and PowerM types; a null
            // lookup result here would throw.
            return device.IsType(ObjectConsts.SPODES2) || device.IsType(ObjectConsts.SPODES3) || device.IsType(ObjectConsts.SPODES2M5) || device.IsType(ObjectConsts.PowerM);
        }

        /// <summary>
        /// Запускает информационный опрос с задержкой, чтобы все значения добавились в базу данных среза
        /// </summary>
        /// <param name="object">Говноагент</param>
        private void QueryCurrentDataAsync(IObjectBase @object)
        {
            // The 15-second delay lets the new device time settle before the data poll is queued.
            Task.Factory.StartNew(() => System.Threading.Thread.Sleep(15000)) // после окончания установки времени - ждем 15 сек - чтобы считалось новое время
                        .ContinueWith(s => QueryCurrentData(@object)); //после ожидания - выполняем операцию опроса
        }

        //выполняет информационный опрос
        private void QueryCurrentData(IObjectBase @object)
        {
            _commandManager.PushCommand(TimeCommandFactory.CreateQueryCurrentDataCommand(_space, @object));
        }

        /// <summary>
        /// Задание времени для устройства
        /// </summary>
        /// <param name="deviceAgent">Ссылка на агента устройства, для которого нужно установить время</param>
        /// <param name="dt">Время, которое нужно установить</param>
        private void SetTimeToDevice(IObjectBase deviceAgent, DateTime dt, short offset, byte clockStatus)
        {
            _logger.Trace(string.Format("Установка времени на устройство: {0}", deviceAgent.Name));

            var command = TimeCommandFactory.CreateSetTimeCommand(_space, deviceAgent, dt, offset,
                                                                                                clockStatus);

            command.Completed += SetTimeCommand_Completed;

            _commandManager.PushCommand(command);
        }

        /// <summary>
        /// Комманда установки времени завершила свою работу
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetTimeCommand_Completed(object sender, ObjectCommandCompleteEventArgs e)
        {
            // The handler is removed first so a second completion of the same command is not
            // handled twice; the work is then queued to the callback thread.
            e.Command.Completed -= SetTimeCommand_Completed;
            AddCallback(() => SetTimeCallback(e.Command));
        }

        private void SetTimeCallback(IObjectCommand command)
        {
            // The device mark is cleared whatever the result, so a failed set can be retried on
            // the next reading that shows drift.
            IndicateStopSetTimeToDevice(command.Object.Handle);

            if (command.Result == CommandResult.Ok)
                _logger.Trace(string.Format("Конец установки времени на устройстве: {0}", command.Object.Name));
            else
                _logger.Error(string.Format("Сбой при установке времени на устройстве {0}", command.Object.Name));

            // The data poll runs even after a failed set.
            QueryCurrentDataAsync(command.Object);
        }

        /// <summary>
        /// Обработчик получения текущего времени
        /// </summary>
        /// <param name="deviceAgent"></param>
        private void GetTimeFromDevice(IObjectBase deviceAgent)
        {
            _logger.Trace(string.Format("Начало установки времени на устройстве: {0}", deviceAgent.Name));
            _logger.Trace(string.Format("Запрос времени с устройства: {0}", deviceAgent.Name));

            var requestTimeCommand = TimeCommandFactory.CreateGetTimeCommand(_space, deviceAgent);
            requestTimeCommand.Completed += GetTimeCommand_Completed;
            _commandManager.PushCommand(requestTimeCommand);
        }

        /// <summary>
        /// Комманда получения времени завершила свою работу
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetTimeCommand_Completed(object sender, ObjectCommandCompleteEventArgs e)
        {
            _logger.Trace("GetTimeCommand_Completed");
            e.Command.Completed -= GetTimeCommand_Completed;
            AddCallback(() => GetTimeCallback(e.Command));
        }

        private void GetTimeCallback(IObjectCommand command)
        {
            //обработаем результат запроса времени
            if (command.Result == CommandResult.Ok)
            {
                //обработаем результат
                var data = command.ResultData.Get(PropertyType.ReadData, (byte[])null);
                // Each failure path below clears the device mark; if it were left, that device
                // would never have its time set again.
                if (data == null || data.Length == 0)
                {
                    _logger.Error(
                        string.Format("Сбой при чтении результата команды запроса времени с устройства {0}",
                                      command.Object.Name));
                    IndicateStopSetTimeToDevice(command.Object.Handle);
                }
                else
                {
                    try
                    {
                        //прочитаем дату, время, офсет, статус часов
                        short deviation = 0;
                        byte clockStatus = 0;

                        TimeCommandSerializer.ReadCommandResult(data, out deviation, out clockStatus);

                        //запускаем команду установки времени вычисленное по замеру измерания                        
                        AddCommand(() => SetTimeToDevice(command.Object,
                                                            DateTime.UtcNow.AddMinutes(-1 * deviation),
                                                            deviation,
                                                            clockStatus));
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, string.Format("Сбой при чтении результата команды запроса времени с устройства {0}", command.Object.Name));
                        IndicateStopSetTimeToDevice(command.Object.Handle);
                    }
                }
            }
            else
            {
                _logger.Error(string.Format("Сбой при запросе времени с устройства {0}, установка времени не завершена", command.Object.Name));
                IndicateStopSetTimeToDevice(command.Object.Handle);
            }
        }

        /// <summary>
        /// Метод для обработки очереди команд
        /// </summary>
        private void ProcessCommands()
        {
            while (true)
            {
                Action actionInvoker = null;
                lock (_callCommandQueueGuard)
                {
                    // When the queue is empty, the worker sets itself to null under the same lock
                    // that AddCommand uses, so a new command either is taken by this loop or
                    // starts a new worker, and never waits with no worker.
                    if (!_commandsQueue.Any())
                    {
                        _processCommands = null;
                        break;
                    }
                    actionInvoker = _commandsQueue.Dequeue();
                }
                // Each action runs outside the lock so that an action can queue more work without
                // deadlock; actions run one at a time in queue order.
                if (actionInvoker != null)
                {
                    try
                    {
                        actionInvoker();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Сбой при обработке команды установки времени");
                    }
                }
            }
        }

        /// <summary>
        /// Метод для обработки компанд колбэков
        /// </summary>
        private void ProcessCallbacks()
        {
            while (true)
            {
                Action actionInvoker = null;
                lock (_callCallbackQueueGuard)
                {
                    // The same hand-off rule holds here: the worker clears itself under the
                    // callback lock that AddCallback uses.
                    if (!_callbackQueue.Any())
                    {
                        _processCallbacks = null;
                        break;
                    }
                    actionInvoker = _callbackQueue.Dequeue();
                }
                if (actionInvoker != null)
                {
                    try
                    {
                        actionInvoker();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Сбой при обработке колбэка команды установки времени");
                    }
                }
            }
        }

        private void AddCommand(Action command)
        {
            lock (_callCommandQueueGuard)
            {
                _commandsQueue.Enqueue(command);
                // At most one worker task exists per queue, so the commands for all devices run in
                // order.
                if (_processCommands == null)
                    _processCommands = Task.Factory.StartNew(ProcessCommands);
            }
        }

        private void AddCallback(Action callback)
        {
            lock (_callCallbackQueueGuard)
            {
                _callbackQueue.Enqueue(callback);
                if (_processCallbacks == null)
                    _processCallbacks = Task.Factory.StartNew(ProcessCallbacks);
            }
        }

        private bool IndicateStartSetingTimeToDevice(int handle)
        {
            bool result = false;
            // _guard is shared with Start and Stop, which replace the set, so device marks are
            // never read while the set is being swapped.
            lock (_guard)
            {
                result = _devicesToSetTime.Add(handle);
            }
            return result;
        }

        private void IndicateStopSetTimeToDevice(int handle)
        {
            lock (_guard)
            {
                _devicesToSetTime.Remove(handle);
            }
        }
    }
}
