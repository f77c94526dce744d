/*
 * Connects a Grid address space to a sandboxed plugin Host. Pushed commands are registered by Id
 * and forwarded to the host, and results coming back update those registered commands before
 * CommandCompleted is raised for them. Measures and object events from the host are turned into
 * Grid types by casting each sandbox object's Tag to IObjectBase. The host's events are hooked
 * only while this class has listeners, and Run hooks them for listeners that were added before a
 * host existed. Shared state is guarded by _sync, and when the host is refused it is journaled,
 * killed, disposed and replaced by a new one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Common.Strings.Properties;
using Grid;
using Grid.Commands;
using Grid.Events;
using Grid.Measures;
using Valnevia.Journal;
using NLog;
using OPCBase;
using Thread.Utils;

namespace Sandbox
{
    /// <summary>
    /// Run must be called before any command can be pushed. Until then Sandbox is null and
    /// PushCommand fails each command, and in test mode it stays that way because Run never creates
    /// a host.
    /// </summary>
    public class SandboxConnectionEx : ICommandManager, IDisposable
    {
        #region private fields
        /// <summary>
        /// Holds the listeners of CommandCompleted. _commandCompletedSubscribed records whether the
        /// host's CommandsResultsRecieved is currently hooked to Sandbox_CommandsResultsRecieved.
        /// </summary>
        private EventHandler<CommandCompletedEventArgs> _commandCompletedHandler;
        /// <summary>
        /// Guards _commands, the three listener delegates, the subscription flags and the Sandbox
        /// reference. Calls that stop the host are made outside it.
        /// </summary>
        private readonly object _sync;
        /// <summary>
        /// Holds the listeners of MeasuresRecieved; it is paired with _measuresSubscribed the same
        /// way the command handler is paired with its flag.
        /// </summary>
        private EventHandler<MeasuresArgsEx> _measuresRecieved;
        private bool _measuresSubscribed;
        private bool _eventsSubscribed;
        /// <summary>
        /// Holds the listeners of EventsRecieved; it is paired with _eventsSubscribed.
        /// </summary>
        private EventHandler<ObjectEventsArgsEx> _eventsRecieved;
        /// <summary>
        /// Holds commands that were pushed and have not finished yet, keyed by IObjectCommand.Id.
        /// Pushing a second command with the same Id replaces the earlier entry, so results are
        /// then matched to the newer command.
        /// </summary>
        private readonly Dictionary<int, IObjectCommand> _commands;
        private bool _commandCompletedSubscribed;
        /// <summary>
        /// Passed to the Host constructor and written into the trace messages about subscription.
        /// </summary>
        private string _channelDescription;
        private readonly Logger _logger;
        /// <summary>
        /// When true, Run returns at once, so no host is ever created.
        /// </summary>
        private readonly bool _testMode; 
        #endregion

        #region ICommandManager members
        /// <summary>
        /// Returns false only when the command could not be handed to the host, after marking it
        /// CompletedWithError. True means it was sent, whatever result the host returned.
        /// </summary>
        public bool PushCommand(IObjectCommand objectCommand)
        {
            OPCBase.IObject objectOPC; // объект в песочнице (в области имен плагинов)
            lock (_sync)
            {
                if (Sandbox == null)
                {
                    objectCommand.SetState("Не запущена песочница");
                    objectCommand.SetResult(CommandResult.CompletedWithError);
                    return false;
                }

                // A command whose Object is not bound to a sandbox object fails here and is never
                // added to _commands.
                IObjectBase objectBase = objectCommand.Object;
                if (objectBase == null || objectBase.OpcObject == null)
                {
                    objectCommand.SetState(string.Format("Объект '{0}' не привязан к песочнице", objectCommand.Object.FullName()));
                    objectCommand.SetResult(CommandResult.CompletedWithError);
                    return false;
                }

                objectOPC = objectBase.OpcObject;
                if (objectOPC == null)
                {
                    // это неверное состояние, такого не может быть
                    objectCommand.SetState(string.Format("Не найден соответствующий объект в песочнице для объекта {0}", objectCommand.Object.FullName()));
                    objectCommand.SetResult(CommandResult.CompletedWithError);
                    return false;
                }

                // регистрируем команду, чтобы мы могли ее отменить
                _commands[objectCommand.Id] = objectCommand;
            }
            
            // Registration happens before this call, so a result delivered while the call is still
            // running can already be found by PreprocessResult. The call itself runs outside
            // _sync.
            CommandResult result = Sandbox.PushCommand(objectOPC, objectCommand.CommandData, objectCommand.Period);

            lock (_sync)
            {
                // While the host call ran, a result handler may already have moved the command
                // past CommandQueued. Only a command that is still queued takes the returned
                // value, so a later state is not overwritten.
                if (objectCommand.Result == CommandResult.CommandQueued)
                {
                    objectCommand.SetResult(result);
                }

                // After this, the command stays registered only while its Result is InProgress or
                // CommandQueued; only registered commands are seen by GetCommands and
                // CancelCommand(int), and only their results are taken.
                switch (objectCommand.Result)
                {
                    case CommandResult.InProgress:
                    case CommandResult.CommandQueued:
                        break;
                    default:
                        RemoveCommand(objectCommand);
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Событие (не обязательное) об окончании выполнения команды
        /// </summary>
        public event EventHandler<CommandCompletedEventArgs> CommandCompleted
        {
            // The first listener hooks the host event, but only if a host already exists.
            // Otherwise Run hooks it later, when it sees a non-null handler.
            add
            {
                lock (_sync)
                {
                    if (Sandbox != null && !_commandCompletedSubscribed)
                    {
                        Sandbox.CommandsResultsRecieved += Sandbox_CommandsResultsRecieved;
                        _commandCompletedSubscribed = true;
                    }

                    _commandCompletedHandler += value;
                }
            }
            remove
            {
                lock (_sync)
                {
                    _commandCompletedHandler -= value;
                    // The host event is unhooked only when the last listener has left and a host
                    // exists.
                    if (_commandCompletedHandler == null && Sandbox != null && _commandCompletedSubscribed)
                    {
                        Sandbox.CommandsResultsRecieved -= Sandbox_CommandsResultsRecieved;
                        _commandCompletedSubscribed = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sends a cancel to the host for the command's sandbox object, and does nothing if no host
        /// runs or the object is not bound. The command stays in _commands until a finishing result
        /// is processed or the host is refused.
        /// </summary>
        public void CancelCommand(IObjectCommand command)
        {
            OPCBase.IObject objectOPC;
            lock (_sync)
            {
                if (Sandbox == null)
                {
                    return;
                }

                IObjectBase objectBase = command.Object;
                if (objectBase == null || objectBase.OpcObject == null)
                {
                    return;
                }

                objectOPC = objectBase.OpcObject;
                if (objectOPC == null)
                {
                    // это неверное состояние, такого не может быть
                    return;
                }
            }
            
            Sandbox.CancelCommand(objectOPC, command.CommandData);
        }

        /// <summary>
        /// Looks up the command by id first. Unknown ids, including those of commands that were
        /// already removed as finished, are ignored.
        /// </summary>
        public void CancelCommand(int id)
        {
            IObjectCommand command = null;

            lock (_sync)
            {
                _commands.TryGetValue(id, out command);
            }

            if (command != null)
            {
                CancelCommand(command);
            }
        }
		
		/// <summary>
		/// Returns a list of registered commands, filtered by initiator and by type. A null or
		/// blank userId matches every initiator, null types matches every type, and an empty types
		/// collection matches none. Example: userId "Admin" matches a command whose Initiator is
		/// "admin", because the comparison ignores case.
		/// </summary>
		public IEnumerable<IObjectCommand> GetCommands(string userId, IEnumerable<CommandType> types)
        {
            List<IObjectCommand> commands = new List<IObjectCommand>();
			userId = userId == null ? null : userId.ToLower();
            lock (_sync)
            {
				// AddRange enumerates the filter at once, so the copy is taken under _sync and the
				// returned list does not change with later pushes or removals. A command with no
				// Initiator reads as an empty string, so it never matches a non-blank userId.
				commands.AddRange(_commands.Values.Where(c => {
							if (!string.IsNullOrWhiteSpace(userId) && !string.Equals(userId, c.CommandData.Get<string>(PropertyType.Initiator, string.Empty), StringComparison.OrdinalIgnoreCase)) {
								return false;
							}
							if (types != null && !types.Contains(c.Type)) {
								return false;
							}
							return true;
						}));
            }

            return commands;
        }
        #endregion

        /// <summary>
        /// Перенаправляет результат команды в событие CommandCompleted, но уже с типизированными свойствами
        /// </summary>
        private void Sandbox_CommandsResultsRecieved(object sender, CommandsResultsArgs e)
        {
            List<IObjectCommand> commands = new List<IObjectCommand>(e.Results.Count());
            // Building the list runs PreprocessResult for every result in the batch before any
            // listener is called.
            commands.AddRange(e.Results.Select(PreprocessResult).Where(command => command != null));

            foreach (IObjectCommand command in commands.Where(cmd => cmd.IsCompleted()))
            {
                // Complete runs before the raise, so it happens even when a listener throws.
                command.Complete();

                try
                {
                    if (_commandCompletedHandler != null)
                    {
                        EventArgExtensions.Raise(new CommandCompletedEventArgs(command), this, ref _commandCompletedHandler);
                    }
                }
                catch (Exception ex)
                {
                    // Оборачиваем исключение клиентской библиотеки и завершаем команду. Иначе будет перезапуск подсистемы.
                    NLog.LogManager.GetCurrentClassLogger().Error(ex, string.Format("Сбой при вызове уведомления о заверншении команды id={0}", command.Id));
                }
            }
        }
        #region constructors
        /// <summary>
        /// Only stores the settings, creates the command registry and initializes the journal. No
        /// host is created until Run.
        /// </summary>
        public SandboxConnectionEx(Grid.IAddressSpace addressSpace, OPCBase.IAddressSpace pluginsAddressSpace,
            string pluginsSearchPath, string pluginsLogsPath, bool testMode = false, string channelDescription = "")
        {
            _sync = new object();
            _testMode = testMode;

            AddressSpace = addressSpace;
            PluginsAddressSpace = pluginsAddressSpace;
            PluginsSearchPath = pluginsSearchPath;
            PluginsLogsPath = pluginsLogsPath;
            _commands = new Dictionary<int, IObjectCommand>();
            _logger = NLog.LogManager.GetCurrentClassLogger();
            _channelDescription = channelDescription;
            // инициализацуия Журнала
            InitJournal();
        }

        /// <summary>
        /// Dispose(false) skips the host teardown, which happens only on the disposing path.
        /// </summary>
        ~SandboxConnectionEx()
        {
            Dispose(false);
        }
        #endregion

        #region public methods
        /// <summary>
        /// Detaches from the current host and stops it, leaving Sandbox null. Run can then create a
        /// new host, and OnSandboxRefused depends on this.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// While a host exists, a second call returns without change. Listeners added before the
        /// host existed are hooked here, before Start is called.
        /// </summary>
        public void Run()
        {
            if (_testMode)
            {
                return;
            }

            lock (_sync)
            {
                if (Sandbox != null)
                {
                    return;
                }

                Sandbox = new Host(_channelDescription);
                Sandbox.SandboxRefused += OnSandboxRefused;

                if (_measuresRecieved != null)
                {
                    Sandbox.MeasuresRecieved += OnMeasuresRecieved;
                    _measuresSubscribed = true;
                }

                if (_eventsRecieved != null)
                {
                    Sandbox.EventsRecieved += OnEventsRecieved;
                    _eventsSubscribed = true;
                }

                if (_commandCompletedHandler != null)
                {
                    Sandbox.CommandsResultsRecieved += Sandbox_CommandsResultsRecieved;
                    _commandCompletedSubscribed = true;
                }

                // Start and SubscribeAll run while _sync is held, so pushes, subscriptions and
                // result lookups in PreprocessResult wait until the host has started and
                // subscribed.
                Sandbox.Start(PluginsAddressSpace, PluginsSearchPath, PluginsLogsPath);

                var logger = NLog.LogManager.GetCurrentClassLogger();
                // The stopwatch times only SubscribeAll, and the time is written at trace level.
                var sw = new Stopwatch();
                sw.Start();
                logger.Trace(string.Format("Подписка на свойства объектов библиотек драйверов {0}...", _channelDescription));

                Sandbox.SubscribeAll();

                logger.Trace(string.Format("Подписка на свойства объектов библиотек драйверов {0} завершена за {1} мс", _channelDescription, sw.ElapsedMilliseconds));
            }
        }
        #endregion

        #region public properties
        public Grid.IAddressSpace AddressSpace { get; private set; }

        public OPCBase.IAddressSpace PluginsAddressSpace { get; private set; }

        /// <summary>
        /// Папка для поиска сборок драйверов
        /// </summary>
        public string PluginsSearchPath { get; private set; }

        /// <summary>
        /// Папка для логов драйверов
        /// </summary>
        public string PluginsLogsPath { get; private set; }

        /// <summary>
        /// Ссылка на песочницу
        /// </summary>
        public Host Sandbox { get; private set; }

        /// <summary>
        /// Событие об изменении состояний объектов
        /// </summary>
        public event EventHandler<ObjectEventsArgsEx> EventsRecieved
        {
            // Works like CommandCompleted's add: the host's EventsRecieved is hooked when the
            // first listener arrives and a host exists.
            add
            {
                lock (_sync)
                {
                    if (Sandbox != null && !_eventsSubscribed)
                    {
                        Sandbox.EventsRecieved += OnEventsRecieved;
                        _eventsSubscribed = true;
                    }

                    _eventsRecieved += value;
                }
            }
            remove
            {
                lock (_sync)
                {
                    _eventsRecieved -= value;
                    // Unhooks the host event once no listener is left.
                    if (_eventsRecieved == null && Sandbox != null && _eventsSubscribed)
                    {
                        Sandbox.EventsRecieved -= OnEventsRecieved;
                        _eventsSubscribed = false;
                    }
                }
            }
        }

        /// <summary>
        /// Событие об изменении свойств объектов
        /// </summary>
        public event EventHandler<MeasuresArgsEx> MeasuresRecieved
        {
            // Hooks the host's MeasuresRecieved for the first listener when a host exists;
            // otherwise Run hooks it later.
            add
            {
                lock (_sync)
                {
                    if (Sandbox != null && !_measuresSubscribed)
                    {
                        Sandbox.MeasuresRecieved += OnMeasuresRecieved;
                        _measuresSubscribed = true;
                    }

                    _measuresRecieved += value;
                }
            }
            remove
            {
                lock (_sync)
                {
                    _measuresRecieved -= value;
                    if (_measuresRecieved == null && Sandbox != null && _measuresSubscribed)
                    {
                        Sandbox.MeasuresRecieved -= OnMeasuresRecieved;
                        _measuresSubscribed = false;
                    }
                }
            }
        }

        /// <summary>
        /// Событие о перезапуске песочницы
        /// </summary>
        public event EventHandler SandboxRestarted; 
        #endregion

        #region private methods
        /// <summary>
        /// The host is copied and Sandbox is cleared under the lock, so other methods see no host
        /// at once. Only handlers that are recorded as hooked are detached.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                Host host;
                lock (_sync)
                {
                    host = Sandbox;
                    if (host == null)
                    {
                        return;
                    }

                    host.SandboxRefused -= OnSandboxRefused;

                    if (_measuresSubscribed)
                    {
                        host.MeasuresRecieved -= OnMeasuresRecieved;
                    }

                    if (_eventsSubscribed)
                    {
                        host.EventsRecieved -= OnEventsRecieved;
                    }

                    if (_commandCompletedSubscribed)
                    {
                        host.CommandsResultsRecieved -= Sandbox_CommandsResultsRecieved;
                    }

                    Sandbox = null;
                }

                host.Stop(); // требуется делать вызов не блокируя sync
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Обрабатывает результат команды и пытается обновить соответствующую ей ObjectCommand. В случае, если команда
        /// не нашлась в списке кэшированных, возвращает null, в противном случае соответствующую ObjectCommand.
        /// </summary>
        /// <param name="result">Результат выполнения команды.</param>
        /// <returns>ObjectCommand, уведомленный о выполнении команды или null.</returns>
        private IObjectCommand PreprocessResult(ObjectCommandResult result)
        {
            IObjectCommand cachedCommand;

            lock (_sync)
            {
                // A result whose Id is not registered is logged and yields null. This covers a
                // command that was already finished and removed.
                if (!_commands.TryGetValue(result.Id, out cachedCommand))
                {
                    if (_logger.IsErrorEnabled)
                    {
                        _logger.Error(string.Format("Пришел результат команды с идентификатором {0}, которой нет в списке команд (тип команды: {1}, тип результата: {2})",
                            result.Id, result.CommandType, result.ResultType));
                    }

                    return null;
                }
            }

            if (_logger.IsTraceEnabled)
            {
                _logger.Trace(string.Format("Получено уведомление о состоянии команды для '{0}': {1}, id={2}, state={3}",
                    cachedCommand.Object.FullName(), cachedCommand.Type, cachedCommand.Id, cachedCommand.Result));
            }

            // Проверять тут надо кэшированную команду!
            if (!CheckCommandResult(cachedCommand, result))
            {
                // A malformed result finishes the command with an error at full progress and
                // unregisters it. Returning null keeps it out of the CommandCompleted loop, so
                // listeners are not told about it.
                cachedCommand.SetState(CommandResult.CompletedWithError, "Неверный формат результата", 1.0);
                cachedCommand.Complete();
                RemoveCommand(cachedCommand);
                return null;
            }

            // CommandState results carry only progress and state text and go to
            // ProcessCommandState. Any other result type copies every ResultData property from the
            // result's arguments.
            var type = (ResultType)result.ResultType;
            if (type == ResultType.CommandState)
            {
                return ProcessCommandState(cachedCommand, result);
            }
            foreach (IPropertyBase property in cachedCommand.ResultData.Properties)
            {
                // Each property is passed its current value as the fallback for result.Get, and
                // each is stamped with the current UTC time and Good quality.
                property.Set(result.Get(property.Definition.Type, property.Value), DateTime.UtcNow, Grid.Quality.Good);
            }

            cachedCommand.SetResult(result.Result);

            // Removal depends on the Result that was just set, so a command that is still
            // InProgress or CommandQueued stays registered for further results.
            if (NeedRemoveCommand(cachedCommand, cachedCommand.Result))
            {
                RemoveCommand(cachedCommand);
            }

            return cachedCommand;
        }

        private void RemoveCommand(IObjectCommand command)
        {
            lock (_sync)
            {
                _commands.Remove(command.Id);
            }
        }

        /// <summary>
        /// Rejects a result whose command type differs from the registered command. Further checks
        /// apply only when the command expects ResultData and the result is not CommandState: the
        /// result type must equal the definition ID, and every property in the definition must be
        /// present in Args. Example: a definition with properties A and B fails against Args that
        /// hold only A.
        /// </summary>
        private bool CheckCommandResult(IObjectCommand command, ObjectCommandResult result)
        {
            if (command.Type != (CommandType)result.CommandType)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error(string.Format("Тип команды не совпадает с типом, указанном в результате: {0} != {1}", command.Type, result.CommandType));
                }
                return false;
            }
            if (command.ResultData == null)
            {
                return true;
            }

            Grid.IObjectDefinition resultDefinition = command.ResultData.Definition;
            if (result.ResultType != (int)ResultType.CommandState && resultDefinition.ID != result.ResultType)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error(string.Format("Тип результата = {0} не совпадает с ожидаемым {1}", result.ResultType, resultDefinition.ID));
                }
                return false;
            }
            if (result.ResultType != (int)ResultType.CommandState && resultDefinition.Properties.Any(arg => !result.Args.ContainsKey(arg.Type)))
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error(string.Format("Результат содержит не все требуемые аргументы. Ид. команды: {0}, тип команды: {1}, тип результата: {2}",
                        command.Id, command.CommandData.Definition.Name, resultDefinition.Name));
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes progress and state text into the registered command. Progress defaults to 0 when
        /// the result has none.
        /// </summary>
        private IObjectCommand ProcessCommandState(IObjectCommand command, ObjectCommandResult result)
        {
            // Тут запись в кэшированную команду
            double progress = result.Get(PropertyType.CommandProgress, 0d);
            // A value above 1 is treated as malformed. Example: 1.5 fails the command, while 1.0
            // and 0.3 are accepted.
            if (progress > 1d)
            {
                // The command is unregistered before it is failed, and null keeps it from being
                // reported.
                RemoveCommand(command);

                if (_logger.IsErrorEnabled)
                {
                    _logger.Error(string.Format("Значения прогресса не может быть больше 1. Ид команды: {0}, тип команды: {1}, прогресс: {2}",
                        command.Id, command.Type, progress));
                }

                command.SetState(CommandResult.CompletedWithError, "Неверный формат значения прогресса", 1.0);
                command.Complete();
                return null;
            }

            // The state text defaults to empty when the result carries none.
            command.SetState(result.Result, result.Get(PropertyType.State, string.Empty), progress);

            _logger.Trace(string.Format("Изменение состояния команды {0} объекту {1}: Ид команды: {2}, прогресс: {3}, состояние: {4}, текст: {5}",
                        command.Type, command.Object.FullName(), command.Id, command.Progress, command.Result, command.State));

            // Removal is decided from result.Result here, in the same way PreprocessResult decides
            // it from the Result it set.
            if (NeedRemoveCommand(command, result.Result))
            {
                RemoveCommand(command);
            }

            return command;
        }

        /// <summary>
        /// True for every result except InProgress and CommandQueued: a finished command leaves the
        /// registry.
        /// </summary>
        private static bool NeedRemoveCommand(IObjectCommand command, CommandResult result)
        {
            return result != CommandResult.InProgress && result != CommandResult.CommandQueued;
        }

        /// <summary>
        /// Maps each sandbox event to an EventBase. The source is the Grid object stored in the
        /// sandbox object's Tag, and the event type is looked up in AddressSpace.Dictionary by
        /// EventCode. Select is lazy, so the mapping runs only when the sequence is enumerated.
        /// </summary>
        private void OnEventsRecieved(object sender, ObjectEventsArgs e)
        {
            // Не передаем события, если слушателей нет
            if (_eventsRecieved == null)
            {
                // Skips building the mapped arguments when nobody listens.
                return;
            }

            try
            {
                // Exceptions raised inside this try, whether from mapping or from listeners, are
                // logged and swallowed and do not reach the host's event.
                EventArgExtensions.Raise(new ObjectEventsArgsEx(e.Events.Select(se => new EventBase()
                    {
                        Source = ((IObjectBase)se.Object.Tag),
                        EventObjectType = AddressSpace.Dictionary.GetObjectByID(se.EventCode),
                        Value = se.Data,
                        TimeEvent = se.Timestamp,
                        TimeReceipt = se.RecievedTime,
                    })), this, ref _eventsRecieved);
            }
            catch(Exception ex)
            {
                NLog.LogManager.GetCurrentClassLogger().Error(ex, "Сбой при обработке события объекта");
            }
        }

        /// <summary>
        /// Maps measures the same way, with the Tag cast to IObjectBase. Unlike OnEventsRecieved,
        /// nothing is caught here, so exceptions go back to whoever raised the host event.
        /// </summary>
        private void OnMeasuresRecieved(object sender, MeasuresArgs e)
        {
            // Не передаем измерения, если слушателей нет
            if (_measuresRecieved == null)
            {
                return;
            }

            EventArgExtensions.Raise(new MeasuresArgsEx(e.Measures.Select(sm => new Grid.Measures.ObjectMeasure
                    {
                        Measure = sm.Measure,
                        Object = (IObjectBase)sm.Object.Tag
                    })),  this, ref _measuresRecieved);
        }

        /// <summary>
        /// Runs these steps in order: journal the diagnostic and kill the host under _sync,
        /// dispose, fail and drop every pending command, start a new host, then raise
        /// SandboxRestarted.
        /// </summary>
        private void OnSandboxRefused(object sender, DiagnosticEventArgs e)
        {
            lock (_sync)
            {
                var host = (Host)sender;

                // The journal source is the module file name without its folder. The object column
                // holds the sandbox object's name, or the localized error text when no object is
                // given.
                Code code = ToJournalCode(e.Code);
                if (e.Object != null)
                {
                    JournalWriter.Put(Path.GetFileName(e.Module), code, GetNameForJournal(e.Object), e.Message);
                }
                else
                {
                    JournalWriter.Put(Path.GetFileName(e.Module), code, Resources.Error, e.Message);
                }

                try
                {
                    host.Kill();
                }
                catch (ArgumentException)
                {
                    // нет процесса - ок, шлюз уже штатно отвалился
                }
            }

            // Dispose detaches every handler and sets Sandbox to null, which is what lets the
            // Run call below create a new host instead of returning early. It stops the host, so
            // it runs outside _sync, which a result being delivered by the host may be waiting for.
            Dispose();

            lock (_sync)
            {
                // Every command still registered is failed with the refusal message at full
                // progress. No CommandCompleted is raised for these commands.
                foreach (IObjectCommand command in _commands.Values)
                {
                    command.SetState(CommandResult.CompletedWithError, e.Message, 1.0);
                    command.Complete();
                }

                _commands.Clear();
            }

            // Run hooks the host events again for listeners that are still attached, because
            // Dispose unhooked them from the old host.
            Run();

            // SandboxRestarted is raised after Run returns, so listeners already see the new
            // Sandbox.
            EventArgExtensions.Raise(EventArgs.Empty, this, ref SandboxRestarted);
        }

        /// <summary>
        /// An unnamed object gets its FullName, definition name and number joined together.
        /// Example: FullName "A", definition "B" and number 3 give "AB №3".
        /// </summary>
        private string GetNameForJournal(OPCBase.IObject @object)
        {
            if (string.IsNullOrEmpty(@object.Name))
            {
                return string.Format("{0}{1} №{2}", @object.FullName, @object.Definition.Name, @object.Number);
            }

            return @object.FullName;
        }

        /// <summary>
        /// Maps sandbox diagnostic codes to journal codes. A host crash becomes Failure, window
        /// detection and both exception kinds become System, and the timer hang and any code not
        /// listed become DeviceError.
        /// </summary>
        private Code ToJournalCode(SelfDiagnosticCode code)
        {
            switch (code)
            {
                case SelfDiagnosticCode.sdcTimerProcHangs:
                    return Code.DeviceError;             // Неисправность устройства
                case SelfDiagnosticCode.sdcWindowDetected:
                    return Code.System;                  // Нештатная ситуация
                case SelfDiagnosticCode.sdcHostCrashed:
                    return Code.Failure;
                case SelfDiagnosticCode.sdcException:
                case SelfDiagnosticCode.sdcStdException:
                    return Code.System;                  // Нештатная ситуация
                default:
                    return Code.DeviceError;             // Неисправность устройства
            }
        }

        /// <summary>
        /// Uses the entry assembly's product name to initialize the journal. When there is no entry
        /// assembly, which is what GetEntryAssembly returns when it is called from unmanaged code,
        /// an empty name is passed instead.
        /// </summary>
        private void InitJournal()
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly == null)
            {
                JournalWriter.Init(string.Empty);
                return;
            }
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(assembly.Location);
            JournalWriter.Init(info.ProductName);
        }
        #endregion
    }
}
