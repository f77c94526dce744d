using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Grid.Commands;
using Grid.Measures;
using NLog;
using Thread.Utils;

namespace Grid.DataMiner.Plugins
{
    /// <summary>
    /// Подсистема (плагин), автоматически закрывающий дырки за счет запуска подчиненных задач для получения практически всех типов данных
    /// Под "дыркой" понимается промежуток времени, за который нет данных определенного типа для учета в статистике, оптимизации и отборе
    /// Поиск дырок производится в хранилище и создаются команды для их закрытия. Т.е. подсистема не заботится о том, как именно данные будут закрыты, 
    /// она только вызывает соответствующую команду. 
    /// При этом даже при обновлении адресного пространства (т.е. редким добавлением объекта и/или канала, или редким удалением) команда может пересоздаваться,
    /// т.е. плагин не реагирует на эти события
    /// </summary>
    public class HolesKillerPlugin : IPlugin
    {
        #region поля

        /// <summary>
        /// Используйте, чтобы лочиться на объекте при операциях чтения/записи других полей - чтобы избежать состояния гонок
        /// </summary>
        private readonly object _guard = new object();

        /// <summary>
        /// Флаг что плагин был запущен.
        /// </summary>
        private bool _started = false;

        /// <summary>
        /// Флаг, указывающий, что мы в обработчике таймера, чтобы исключить порождение нескольких задач-шимов
        /// </summary>
        private bool _inTimer = false;
        
        /// <summary>
        /// Используйте этот объект для ведения лога с помощью NLog
        /// </summary>
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Для работы с хранилищем
        /// </summary>
        private readonly IMeteringsStorage _storage;

        /// <summary>
        /// Для работы с адресным пространством сервера
        /// </summary>
        private readonly IAddressSpace _space;

        /// <summary>
        /// для синхронизации доступа к адресному пространству (дополнительно к собственным блокировкам в адресном пространстве)
        /// </summary>
        private readonly ISynchronizable _spaceSync;

        /// <summary>
        /// Для отправки отложенных команд объектам
        /// </summary>
        private readonly ICommandManager _commandManager;

        /// <summary>
        /// для сравнения дырок в типах коллекций
        /// </summary>
        private readonly IEqualityComparer<MeteringHole> _holesComparer;

        /// <summary>
        /// Таймер периодического обновления состояния объектов
        /// </summary>
        private Timer _searchTimer;

        #endregion

        #region конструкторы

        /// <summary>
        /// Конструктор с введением зависимостей
        /// </summary>
        /// <param name="storage">Хранилище, из которого читаем статистику</param>
        /// <param name="space">Адресное пространство, в котором ищем говноагентов</param>
        /// <param name="spaceSync">Синхронизатор доступа к адресному пространству</param>
        /// <param name="commandManager">Менеджер команд, через который отправляем команду</param>
        public HolesKillerPlugin(IMeteringsStorage storage, IAddressSpace space, ISynchronizable spaceSync, ICommandManager commandManager)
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

            _holesComparer = new HolesComparer();
        }

        #endregion

        #region IPlugin

        public Task StartAsync()
        {
            return Task.Factory.StartNew(Start);
        }

        public Task StopAsync()
        {
            return Task.Factory.StartNew(Stop);
        }        
        
        #endregion

        #region приватные методы

        /// <summary>
        /// Запускает подсистему. Синхронная реализация.
        /// </summary>
        private void Start()
        {
            lock (_guard)
            {
                if (_started)
                    return;

                _logger.Trace("Запуск подсистемы поиска дырок...");

                // Any failure in scheduling is only logged, and _started is still set true below,
                // so a later Stop still runs and disposes whatever timer exists.
                try
                {
                    //запустим задачу поиска дырок
                    if (Properties.Settings.Default.SearchHolesOnStart)
                        Task.Factory.StartNew(SearchAndKillHoles, TaskCreationOptions.LongRunning);

                    //задача таймера периодического обновления
                    if (Properties.Settings.Default.HolesSearchOnPeriod)
                        _searchTimer = new Timer(SearchHolesTimerCallback, null, Properties.Settings.Default.HolesSearchPeriod, Properties.Settings.Default.HolesSearchPeriod);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Сбой при запуске подсистемы поиска дырок");
                }                

                _logger.Trace("Запуск подсистемы поиска дырок завершен.");
                // _started is set last, inside the lock, so the first search or timer tick that
                // gets the lock after this sees the plugin as started.
                _started = true;
            }
        }

        /// <summary>
        /// Останавливает подсистему. Синхронная реализация.
        /// </summary>
        private void Stop()
        {
            lock (_guard)
            {
                if (!_started)
                    return;

               _logger.Trace("Остановка подсистемы поиска дырок...");

                // Disposing the timer stops future ticks but does not wait for a tick that is
                // already running; that tick finds _started false on its next check.
                if (_searchTimer != null)
                {
                    _searchTimer.Dispose();
                    _searchTimer = null;
                }

               _logger.Trace("Остановка подсистемы поиска дырок завершена.");

                _started = false;
            }
        }

        /// <summary>
        /// Периодическая задача поиска дырок
        /// </summary>
        /// <param name="state"></param>
        private void SearchHolesTimerCallback(object state)
        {
            // _inTimer keeps ticks from overlapping: if a search takes longer than
            // HolesSearchPeriod, later ticks return at once instead of starting a second search.
            lock (_guard) //лочимся, чтобы покрыть рассинхронизацию с вызовом остановки подсистемы
            {
                if (_inTimer)
                    return;
                if (!_started)
                    return;
                _inTimer = true;
            }

            // The search runs outside the lock so Stop is not blocked for the whole search; a long
            // search therefore can finish after Stop has returned.
            SearchAndKillHoles();

            lock (_guard)
            {
                _inTimer = false;
            }
        }

        /// <summary>
        /// Ищет основные типы дырок для основных объектов и отправляет команды на закрытие дырок, если они найдены
        /// </summary>
        private void SearchAndKillHoles()
        {
            // This check is repeated here because the start-up search task calls this method
            // directly and does not go through the timer callback.
            lock (_guard) //лочимся, чтобы покрыть рассинхронизацию с вызовом остановки подсистемы
            {
                if (!_started)
                    return;
            }

            try
            {
                var now = DateTime.Now;
                // Settings are reloaded before each search so changes to HolesSearchDeep take
                // effect without a restart.
                Properties.Settings.Default.Reload();

                // The window ends now and reaches back HolesSearchDeep; for example, with a depth
                // of 2 days and now at 10:00 the search covers from 10:00 two days ago to 10:00
                // today.
                var from = now.Subtract(Properties.Settings.Default.HolesSearchDeep);

                //ищем данные в хранилище 
               var sw = new Stopwatch();
               sw.Start();

               _logger.Info(string.Format("Поиск дырок (глубина поиска {0}) ...",
                    Properties.Settings.Default.HolesSearchDeep));

                // The channel list is rebuilt on every search, so tags added or removed in the
                // dictionary take effect on the next run.
                var requestParams = new MeteringHolesRequestParams(OverwatchedChannels(), from, now);

                // ToArray runs the storage query once, so the count in the log and the kill pass
                // use the same holes.
                var holes = _storage.GetMeteringHoles(requestParams).ToArray();

               _logger.Info(string.Format("Завершен поиск дырок за {0} мс, найдено {1} дырок",
                    sw.ElapsedMilliseconds, holes.Length));

                KillHoles(holes);
            }
            catch (Exception ex)
            {
               _logger.Error(ex, "Сбой при поиске дырок");
            }
        }

        /// <summary>
        /// Огородил в метод, чтобы в нем изолировать доступ к списку каналов, хотя сейчас этот код можно перекомпоновать
        /// Возвращает перечень каналов, которые наблюдаем
        /// </summary>
        /// <returns></returns>
        private IEnumerable<ChannelDescription> OverwatchedChannels()
        {
            // The same set of tagged measure types is listed once for each of the three interval
            // kinds, so every watched type is searched at night, half-hour and current-month
            // depth.
            return OverwatchedChannels(IntervalType.NightV1)
                    .Concat(OverwatchedChannels(IntervalType.HalfHourV1))
                    .Concat(OverwatchedChannels(IntervalType.CurrentMonth));
        }

        /// <summary>
        /// Огородил в метод, чтобы в нем изолировать доступ к списку каналов, хотя сейчас этот код можно перекомпоновать
        /// Возвращает перечень каналов для объекта, который наблюдаем
        /// </summary>
        /// <param name="interval"></param>
        /// <returns></returns>
        private IEnumerable<ChannelDescription> OverwatchedChannels(IntervalType interval)
        {
            // Only measure types whose dictionary entry exists and carries the CheckHoles tag are
            // watched; types with no entry are skipped.
            foreach (Measures.Type type in Enum.GetValues(typeof(Measures.Type)))
            {
                var definition = _space.Dictionary.GetObjectByID((int)type);
                if (definition != null && definition.CheckTag(TagID.CheckHoles))
                    yield return new ChannelDescription(type, interval, default(ValueInterpretation));
            }
        }

        /// <summary>
        /// Закрывает дырки: перебирает дырки, упорядочитывает их по объекту, выбирает по каждому объекту агента (запрашивающего опрос чего нужно),
        /// для этого агента выбирает каждую дырку и создает необходимый для закрытия этой дырки тип опроса
        /// </summary>
        /// <param name="holes"></param>
        private void KillHoles(MeteringHole[] holes)
        {
            // With no holes the method returns early, so nothing is logged about sending commands.
            if (!holes.Any())
                return;

            //для каждого объекта определяем агента, которому нужно запросить опрос конкретного типа
            //и на время запроса лочимся, чтобы даже объект, которого также может удалить агент, сохранил свою консистентность
            var swCreateHole = new Stopwatch();
            swCreateHole.Start();
            _logger.Info("Начато формирование и отправка команд для закрытия дырок");

            // Holes are grouped by object so the read lock and the agent lookup happen once per
            // device, not once per hole.
            var holeGroup = holes.GroupBy(h => h.Identity.IdObject);

            foreach (var group in holeGroup)
            {
                // The read lock is held while the object and its agent are looked up and the
                // commands are built, so the address space cannot change under them; EndRead in
                // finally also runs on each continue.
                _spaceSync.BeginRead();
                try 
                { 
                    var obj = _space.ObjectById(group.Key);
                    if (obj == null)
                        continue;

                    if (!obj.IsDevice())
                    {
                        _logger.Trace(string.Format("Пропускаем объект {0}, так как не является устройством", obj.Name));
                        continue;
                    }
                    var agent = obj.AgentForDevice();
                    if (agent == null)
                    {
                        _logger.Trace(string.Format("Пропускаем объект {0}, так как не найден агент для него", obj.Name));
                        continue;
                    }

                    KillHolesForDevice(agent, group);
                }
                finally
                {
                    _spaceSync.EndRead();
                }
            }

            _logger.Info(string.Format("Завершено формирование и отправка команд для закрытия дырок за {0} мс", swCreateHole.ElapsedMilliseconds));
        }

        /// <summary>
        /// Для агента формирует и запускает команду закрытия всех дырок для одного устройства
        /// </summary>
        /// <param name="agent"></param>
        /// <param name="group"></param>
        private void KillHolesForDevice(IObjectBase agent, IGrouping<int, MeteringHole> group)
        {
            // Duplicate holes are removed with HolesComparer, so two holes with the same bounds,
            // object, interval type and phase send only one command.
            var intervalGroup = group.Distinct(_holesComparer).GroupBy(h => h.Identity.IntervalType); //есть опасность получить дырки с одинаковым id объекта, но разными типами интервалов
            foreach (var iGroup in intervalGroup)
            {
                foreach (var hole in iGroup)
                {
                    var command = CreateHoleKillerCommand(agent, hole);
                    if (command != null)
                    {
                        _logger.Trace(string.Format(
                            "Отправляем команду запроса за интервал объекту {0} id={1}, начало: {2} (utc), конец: {3} (utc), тип интервала: {4}, фаза: {5}",
                            agent.Name, agent.Id, hole.Begin, hole.End, hole.Identity.IntervalType,
                            hole.Identity.Type.ToPhase()));
                        // Commands are sent without a completion handler, so this plugin does not
                        // learn whether the re-read worked; a hole that stays open is simply found
                        // again on a later search.
                        _commandManager.PushCommand(command); //объект только один и без привязанного callback - выполнится и выбросится
                    }
                }
            }
        }
        
        /// <summary>
        /// Создает команду запроса опроса конкретного типа за конкретный интервал на основании самой дырки
        /// </summary>
        /// <returns></returns>
        private IObjectCommand CreateHoleKillerCommand(IObjectBase agent, MeteringHole hole)
        {
            //проверяем правила
            if (!IsAutoQueryEnabled(agent, hole.Identity.IntervalType))
                return null;

            var command = ObjectCommandFactory.Create(_space, agent, CommandType.QueryByInterval);
            var query = ObjectCommandFactory.ToQueryByIntervalType(hole.Identity.IntervalType);
            // The command carries the hole bounds in OptionalData and AdditionalData and the query
            // kind in ResultCode; the agent side reads these fields.
            command.CommandData.Set(PropertyType.OptionalData, hole.Begin);
            command.CommandData.Set(PropertyType.AdditionalData, hole.End);
            command.CommandData.Set(PropertyType.ResultCode, query);
            var phase = hole.Identity.Type.ToPhase();
            // The phase is set only when the measure type maps to a phase, so a command with no
            // phase has no CurrentValue.
            if (phase != Phase.None)
                command.CommandData.Set(PropertyType.CurrentValue, (int)phase);
            return command;
        }

        private static bool IsAutoQueryEnabled(IObjectBase agent, IntervalType interval)
        {
            switch (interval)
            {
                case IntervalType.NightV1:
                    // Night and half-hour auto-queries are enabled by default when the agent has
                    // no value for the property.
                    return agent.Get(PropertyType.AutoNightQuery, true);
                case IntervalType.CurrentMonth:
                    // Current-month holes are always queried; no per-agent setting turns them off.
                    return true;
                case IntervalType.HalfHourV1:
                    return agent.Get(PropertyType.AutoHalfHourQuery, true);
                case IntervalType.HourV1:
                    return agent.Get(PropertyType.AutoHourQuery, true);
            }
            // Any interval type not listed is allowed, so a new interval type is queried unless a
            // case for it is added here.
            return true; //по умолчанию плагин может опросить
        }
        #endregion
    }
}
