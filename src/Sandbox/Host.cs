/*
 * Host mirrors an address space of OPCBase objects into a sandbox server and relays data both
 * ways. Start loads plugins, wraps every descendant of the root in an Object carrying its type
 * info, hooks each property's Changed event, listens for new objects and starts a liveness timer.
 * Local property changes go into a queue that a single background task drains into set-tag calls.
 * Sandbox callbacks look up handles in FObjects and then either set properties or raise the public
 * measure, event and command-result events. Start must run before any property changes, because
 * the queue it creates is used by PropertyOnChanged, and SubscribeAll needs the system root that
 * CreateObjects keeps.
 */
namespace Sandbox
{
    using System;

    using Grid;
    using Grid.Commands;

    using Thread.Utils;

    public partial class Host
    {
        #region Private

        /// <summary>
        /// LogsPath is set in Start, and the manager is passed to every Object that is created.
        /// </summary>
        private readonly LogManager FLogManager = new LogManager();
        /// <summary>
        /// Handle-to-Object map that is passed to each Object constructor; every sandbox callback
        /// resolves its handles here, and DestroyObjects clears it.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<uint, Object> FObjects =
            new System.Collections.Generic.Dictionary<uint, Object>();
        private OPCSandboxLib.OPCSandBoxServer FSandboxServer;
        /// <summary>
        /// Two-level lookup from object type, then subtype, to type info. It stays null until
        /// LoadObjectTypes runs, and CreateObjects loads it on first use.
        /// </summary>
        private System.Collections.Generic.Dictionary<OPCBase.ObjectType, System.Collections.Generic.Dictionary<int, OPCSandboxLib.ObjectTypeInfo>> FTypesMap;
        /// <summary>
        /// Set only when the tree passed to CreateObjects has an otSystem root; SubscribeAll and
        /// DestroyObjects walk from it.
        /// </summary>
        private OPCBase.IObject FRoot;
        
        private string _channelDescription;
        /// <summary>
        /// Pending property changes, recreated by each Start. The queue object is also the lock
        /// guarding _writeTagThreadExecuted.
        /// </summary>
        private System.Collections.Generic.Queue<OPCBase.IProperty> _writeQueue;
        /// <summary>
        /// True while a drain task is running, so PropertyOnChanged starts a new task only when
        /// none is draining.
        /// </summary>
        private volatile bool _writeTagThreadExecuted;
        /// <summary>
        /// Volatile because the drain loop and PropertyOnChanged read it without a lock; once it is
        /// true, changes are no longer queued and the drain loop exits.
        /// </summary>
        private volatile bool _stoped;
        /// <summary>
        /// Once Kill sets this, DestroyObject stops calling the server and only clears local state.
        /// </summary>
        private bool _killed;
        /// <summary>
        /// Property ID holding the plugin's persisted data, exchanged in
        /// FSandboxServer_SaveReadData.
        /// </summary>
        private const int PluginDataPropertyId = 1400;
        private const uint CancelCommandTypeId = (uint)CommandType.Cancel;
        /// <summary>
        /// Serialises PushCommand and CancelCommand, and their checks of FSandboxServer, against
        /// each other.
        /// </summary>
        private readonly object _guard = new object();
        private OPCBase.IAddressSpace _addressSpace;

        private readonly NLog.Logger _logger;
        /// <summary>
        /// Starts signalled; the drain task resets it for the duration of one property write, so a
        /// waiter blocks only while a write is in progress.
        /// </summary>
        private readonly System.Threading.ManualResetEvent _canStop;

        
        /// <summary>
        /// Read through SandboxProcessID, which Kill uses to find the process.
        /// </summary>
        private uint _sandboxProcessID;
        /// <summary>
        /// Module name reported when the liveness timer detects a failure.
        /// </summary>
        private string _sandboxModule;
        /// <summary>
        /// First tick after one second, then every five seconds, until a failure is detected.
        /// </summary>
        private System.Threading.Timer _sandboxWatcherTimer;
        /// <summary>
        /// Guards the state flags and address space that Start and Kill assign.
        /// </summary>
        private readonly object _lockObject = new object();

        #endregion

        #region Constructor

        /// <summary>
        /// The channel description only labels log and diagnostic messages so that several
        /// sandboxes can be told apart.
        /// </summary>
        public Host(string channelDescription = "")
        {
            _logger = NLog.LogManager.GetCurrentClassLogger();
            _canStop = new System.Threading.ManualResetEvent(true);
            _channelDescription = channelDescription;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Walks every descendant of Root, but not Root itself, and creates a sandbox Object for
        /// each one, hooking all of its properties. It returns the number of objects the sandbox
        /// failed to create; for example, 10 descendants with 2 failures returns 2, and each
        /// failure is logged. It throws when no server is loaded.
        /// </summary>
        private int CreateObjects(OPCBase.IObject Root, string PluginsLogPath)
        {
            if (FSandboxServer == null)
            {
                throw new System.InvalidOperationException("Библиотеки драйверов не загружены");
            }
            // The type map is built once and reused on later calls.
            if (FTypesMap == null)
            {
                LoadObjectTypes();
            }
            var Result = 0;
            foreach (var Obj in ObjectTreeEnumerator(Root))
            {
                // GetObjectTypeInfo may return null when the server reports no matching type and
                // subtype; the Object is still constructed with it.
                var Object = new Object(FObjects, FSandboxServer, Obj, GetObjectTypeInfo(Obj), FLogManager);
                foreach (var Prop in Obj.Properties)
                {
                    Prop.Changed += PropertyOnChanged;
                }
                if (!Object.CreatedInSandbox)
                {
                    NLog.LogManager.GetCurrentClassLogger().Error(string.Format("Не удалось создать объект {0} в песочнице {1}", Obj.FullName, _channelDescription));
                    Result++;
                }
            }
            // A non-system root leaves FRoot unchanged, so SubscribeAll and DestroyObjects keep
            // using the earlier root, or do nothing if none was set.
            if (Root.Definition.Type == OPCBase.ObjectType.otSystem)
            {
                FRoot = Root;
            }
            return Result;
        }

        /// <summary>
        /// Queues a changed property for the drain task and starts that task if none is running.
        /// </summary>
        private void PropertyOnChanged(object sender, OPCBase.PropertyChangedArg e)
        {
            // Sandbox callbacks set properties with this Host as the sender; skipping those
            // changes keeps values that came from the sandbox from being written back to it.
            if (sender == this)
            {
                return;
            }

            if (_stoped)
            {
                return;
            }
            // The enqueue and the flag check share the lock with the drain task's empty check. A
            // change that arrives while the task is finishing is therefore either picked up by
            // that task or starts a new one.
            lock (_writeQueue)
            {
                _writeQueue.Enqueue(e.Property);
                if (!_writeTagThreadExecuted)
                {
                    _writeTagThreadExecuted = true;
                    // LongRunning asks the scheduler for a dedicated thread, because the loop may
                    // run for as long as changes keep arriving.
                    System.Threading.Tasks.Task.Factory
                        .StartNew(WriteTagsToSandboxServer, System.Threading.Tasks.TaskCreationOptions.LongRunning);
                }
            }
        }

        /// <summary>
        /// Takes one property at a time from the queue and sends its current ID, quality,
        /// timestamp, value and object handle to the server. Values are read at send time, so a
        /// property queued twice sends its latest value twice. It returns once the queue is empty,
        /// clearing the running flag under the lock. Exceptions are logged and the loop carries on
        /// with the next item.
        /// </summary>
        private void WriteTagsToSandboxServer()
        {
            while (!_stoped)
            {
                OPCBase.IProperty prop;
                lock (_writeQueue)
                {
                    if (_writeQueue.Count == 0)
                    {
                        _writeTagThreadExecuted = false;
                        return;
                    }
                    prop = _writeQueue.Dequeue();
                }
                
                // The finally block sets the event again on every path, including the continue for
                // objects the sandbox did not create.
                _canStop.Reset();

                try
                {
                    OPCBase.IObject owner = prop.Owner;
                    var Object = (Object)owner.SandboxObject;
                    if (!Object.CreatedInSandbox)
                        continue;

                    string Error;
                    var requestedData = FSandboxServer.Factory.CreateSetTagData();
                    requestedData.ID = (uint)prop.Definition.ID;
                    requestedData.Quality = prop.Quality.Value;
                    requestedData.SBObjectHandle = Object.SBHandle;
                    requestedData.Timestamp = prop.Timestamp;
                    requestedData.Value = prop.Value;
                    
                    // The error text the server returns is not inspected.
                    FSandboxServer.SetTagDataEx(requestedData, out Error);
                }
                catch (Exception exception)
                {
                    _logger.Error(exception, "Сбой при обработке очереди записи свойств в песочницу {0}", _channelDescription);
                }
                finally
                {
                    _canStop.Set();
                }
            }
            // Reached only when stopping breaks the loop; any properties still queued stay in the
            // queue.
            _writeTagThreadExecuted = false;
        }

        /// <summary>
        /// Sends one command for an object and returns the server's result. The command ID and
        /// handle go through Math.Abs before the uint cast, so -5 becomes 5. Math.Abs(int.MinValue)
        /// throws OverflowException, which the catch turns into cmdrExecutionError, as it does any
        /// other failure while building or pushing. Each command property becomes an argument made
        /// of its type, name and value.
        /// </summary>
        public CommandResult PushCommand(OPCBase.IObject @object, IObjectBase command, int period)
        {
            lock (_guard)
            {
                if (FSandboxServer == null)
                {
                    throw new InvalidOperationException("Песочница не запущена");
                }

                var Object = @object.SandboxObject as Object;
                if (Object == null)
                {
                    throw new InvalidOperationException(string.Format("Объект песочницы для объекта пространства '{0}' неизвестен", @object.FullName));
                }
                try
                {
                    var objectCommand = FSandboxServer.Factory.CreateObjectCommand((uint)Math.Abs(command.Definition.ID), (uint)Math.Abs(command.Handle), Object.SBHandle, (uint)period);
                    foreach (IPropertyBase Property in command.Properties)
                    {
                        objectCommand.AddArg((uint)Property.Definition.Type, Property.Definition.Name, Property.Value);
                    }
                    FSandboxServer.PushObjectCommand(objectCommand);
                    return (CommandResult)objectCommand.Result;
                }
                catch (Exception)
                {
                    return CommandResult.cmdrExecutionError;
                }
            }
        }

        /// <summary>
        /// Pushes a command of the cancel type that carries the absolute ID of the command to
        /// cancel, with a period of 0. Failures after the precondition checks are ignored, and
        /// nothing reports whether the cancel took effect.
        /// </summary>
        public void CancelCommand(OPCBase.IObject @object, IObjectBase command)
        {
            lock (_guard)
            {
                if (FSandboxServer == null)
                {
                    throw new InvalidOperationException("Песочница не запущена");
                }

                var Object = @object.SandboxObject as Object;
                if (Object == null)
                {
                    throw new InvalidOperationException(string.Format("Объект песочницы для объекта пространства '{0}' неизвестен", @object.FullName));
                }
                try
                {
                    var objectCommand = FSandboxServer.Factory.CreateObjectCommand(CancelCommandTypeId, (uint)Math.Abs(command.Id), Object.SBHandle, 0);
                    FSandboxServer.PushObjectCommand(objectCommand);
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Handlers receive batches built by the sandbox callbacks below; a callback returns early
        /// when nobody is subscribed.
        /// </summary>
        public event EventHandler<MeasuresArgs> MeasuresRecieved;

        public event EventHandler<ObjectEventsArgs> EventsRecieved;

        public event EventHandler<CommandsResultsArgs> CommandsResultsRecieved;

        public event EventHandler<DiagnosticEventArgs> SandboxRefused;


        /// <summary>
        /// Resets the state flags, recreates the write queue (dropping anything left from before),
        /// sets a log folder named after the current local time, loads plugins and mirrors the
        /// whole tree. Only after that does it listen for objects created later and start the
        /// liveness timer. The failure count from CreateObjects is discarded here.
        /// </summary>
        public void Start(OPCBase.IAddressSpace addressSpace, string PluginsPath, string PluginsLogPath)
        {
            lock (_lockObject)
            {
                _stoped = false;
                _addressSpace = addressSpace;
                _killed = false;
            }
            _writeQueue = new System.Collections.Generic.Queue<OPCBase.IProperty>();
            var logger = NLog.LogManager.GetCurrentClassLogger();
            // The trailing backslash makes LogsPath a directory prefix that file names can be
            // appended to.
            FLogManager.LogsPath = System.IO.Path.Combine(PluginsLogPath, DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss")) + "\\";
            var stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            logger.Trace("Загрузка библиотек драйверов (плагинов) в песочницу {0}...", _channelDescription);
            LoadPlugins(PluginsPath);
            logger.Trace("Загрузка библиотек драйверов (плагинов) в песочницу {0} завершена за {1} мс", _channelDescription, stopwatch.ElapsedMilliseconds);
            stopwatch.Restart();
            logger.Trace("Создание объектов в песочнице {0}...", _channelDescription);
            CreateObjects(_addressSpace.Root, PluginsLogPath);
            logger.Trace("Создание объектов в песочнице {0} завершено за {1} мс", _channelDescription, stopwatch.ElapsedMilliseconds);
            addressSpace.ObjectCreated += AddressSpaceOnObjectCreated;

            _sandboxWatcherTimer = new System.Threading.Timer(RaiseSandboxRefusedEventIfSandboxNotAlive, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// Returns the main-module path of the server's process, or an empty string if the process
        /// or its module cannot be read; the failure is logged.
        /// </summary>
        private string GetSandboxModuleName(OPCSandboxLib.OPCSandBoxServer fSandboxServer)
        {
            try
            {
                return System.Diagnostics.Process.GetProcessById((int)fSandboxServer.ProcessID).MainModule.FileName;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Сбой при определении имени модуля");
                return string.Empty;
            }
        }

        /// <summary>
        /// Reading ProcessID serves as a liveness probe. If it throws, including when
        /// FSandboxServer is null, the timer is disposed so no further ticks are scheduled, and a
        /// host-crashed diagnostic is raised with the stored module name.
        /// </summary>
        private void RaiseSandboxRefusedEventIfSandboxNotAlive(object state)
        {
            try
            {
                var p = FSandboxServer.ProcessID;
            }
            catch (Exception)
            {
                _sandboxWatcherTimer?.Dispose();
                RaiseSandboxRefusedEvent(SelfDiagnosticCode.sdcHostCrashed, 
                    _sandboxModule,
                    $"Сбой при обращении к песочнице {_channelDescription}",
                    null);
            }
        }

        /// <summary>
        /// Kills the sandbox process by its stored ID, ignoring every exception, such as when no
        /// process has that ID. It then marks the host as killed so later object destruction skips
        /// server calls.
        /// </summary>
        public void Kill()
        {
            try
            {
                _logger.Info("Убиваем процесс песочницы...");
                System.Diagnostics.Process.GetProcessById(SandboxProcessID).Kill();
            }
            catch
            {
            }
            lock (_lockObject)
            {
                _killed = true;
            }
        }

        /// <summary>
        /// Mirrors an object added after Start in the same way as CreateObjects. Unlike startup
        /// objects, which wait for SubscribeAll, it is subscribed at once. The event is ignored
        /// while no server is loaded.
        /// </summary>
        private void AddressSpaceOnObjectCreated(object sender, OPCBase.ObjectCreatedArgs objectCreatedArgs)
        {
            if (FSandboxServer == null)
                return;
            var opcBaseObj = objectCreatedArgs.Object;
            var Object = new Object(FObjects, FSandboxServer, opcBaseObj, GetObjectTypeInfo(opcBaseObj), FLogManager);

            foreach (var Prop in opcBaseObj.Properties)
            {
                Prop.Changed += PropertyOnChanged;
            }

            Subscribe(opcBaseObj);
        }
        #region Subscribe/Unsubscribe
        public void SubscribeAll()
        {
            // FRoot is null until a system root has been mirrored, so this does nothing before
            // that.
            if (FRoot == null)
                return;

            foreach (var Obj in ObjectTreeEnumerator(FRoot))
            {
                Subscribe(Obj);
            }
        }

        /// <summary>
        /// Subscribes the object to every one of its property IDs, in property order; properties
        /// with IDs 10, 20 and 1400 give the array {10, 20, 1400}. Objects with no sandbox Object,
        /// or ones the sandbox did not create, are skipped.
        /// </summary>
        private static void Subscribe(OPCBase.IObject Obj)
        {
            var Object = Obj.SandboxObject as Object;
            if ((Object != null) && (Object.CreatedInSandbox))
            {
                uint[] ID = new uint[Obj.Properties.Count];
                for (var Counter = 0; Counter < Obj.Properties.Count; Counter++)
                {
                    ID[Counter] = (uint)Obj.Properties[Counter].Definition.ID;
                }
                Object.Subscribe(ID);
            }
        }
        #endregion

        /// <summary>
        /// Unchecked cast of the stored uint process ID.
        /// </summary>
        public int SandboxProcessID => (int)_sandboxProcessID;

        public delegate void OnChangeTagDataHandler(Object Object, System.Collections.Generic.IList<CallbackData> Data);
        #endregion

        #region Destroy

        /// <summary>
        /// Destroys the tree bottom-up. It first unhooks this object's properties so no more writes
        /// are queued for it, then destroys its children, then the object itself. The object is
        /// cleared and detached whether or not the server call is made. An exception is logged for
        /// this object only, because its children have already been handled.
        /// </summary>
        private void DestroyObject(OPCBase.IObject Obj)
        {
            string Error;
            foreach (var Prop in Obj.Properties)
            {
                Prop.Changed -= PropertyOnChanged;
            }

            foreach (var ChildObj in Obj.Children)
            {
                DestroyObject(ChildObj);
            }

            try
            {
                var Object = Obj.SandboxObject as Object;
                if (Object.CreatedInSandbox && !_killed)
                {
                    FSandboxServer.DestroyObject((Obj.SandboxObject as Object).SBHandle, out Error);
                }
                Object.Clear();
                Obj.SandboxObject = null;
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Destroys the children of FRoot, leaving the root itself alone, which matches
        /// CreateObjects wrapping only descendants. It then empties the handle map; with no root or
        /// no server it returns early and leaves the map as it is.
        /// </summary>
        private void DestroyObjects()
        {
            _logger.Trace($"Уничтожение объектов песочницы {_channelDescription}");
            if (FRoot == null)
            {
                return;
            }
            if (FSandboxServer == null)
            {
                return;
            }
            foreach (var Obj in FRoot.Children)
            {
                DestroyObject(Obj);
            }
            FObjects.Clear();
        }

        #endregion

        #region Object types

        /// <summary>
        /// Builds the type map by reading each type the server reports, indexed from 0 to
        /// ObjectTypesCount - 1, and groups them by Type and then SubType. A later entry with the
        /// same pair overwrites an earlier one. With no server the map stays null.
        /// </summary>
        private void LoadObjectTypes()
        {
            if (FSandboxServer == null)
                return;
            FTypesMap = new System.Collections.Generic.Dictionary<OPCBase.ObjectType, System.Collections.Generic.Dictionary<int, OPCSandboxLib.ObjectTypeInfo>>();
            for (uint Counter = 0; Counter < FSandboxServer.ObjectTypesCount; Counter++)
            {
                OPCSandboxLib.ObjectTypeInfo Info = FSandboxServer.GetObjectTypeByIndex(Counter);
                if (FTypesMap.ContainsKey((OPCBase.ObjectType)Info.Type))
                {
                    FTypesMap[(OPCBase.ObjectType)Info.Type][(int)Info.SubType] = Info;
                }
                else
                {
                    var NewDict = new System.Collections.Generic.Dictionary<int, OPCSandboxLib.ObjectTypeInfo>();
                    NewDict[(int)Info.SubType] = Info;
                    FTypesMap[(OPCBase.ObjectType)Info.Type] = NewDict;
                }
            }
        }

        /// <summary>
        /// Looks the object up by its definition Type and then by its UserID as the subtype. It
        /// returns null when the map is not loaded or either key is missing.
        /// </summary>
        private OPCSandboxLib.ObjectTypeInfo GetObjectTypeInfo(OPCBase.IObject Obj)
        {
            if (FTypesMap == null)
                return null;
            System.Collections.Generic.Dictionary<int, OPCSandboxLib.ObjectTypeInfo> SubTypes;
            OPCSandboxLib.ObjectTypeInfo TypeInfo;
            if (FTypesMap.TryGetValue(Obj.Definition.Type, out SubTypes))
            {
                if (SubTypes == null)
                    return null;
                if (SubTypes.TryGetValue(Obj.Definition.UserID, out TypeInfo))
                {
                    return TypeInfo;
                }
                return null;
            }
            return null;
        }
        #endregion

        #region Events
        /// <summary>
        /// Answers the server's request for an object's tag with that object's full name. For an
        /// unknown handle, Result is left untouched.
        /// </summary>
        private void FSandboxServer_GetObjectOPCTag(uint SMObjectHandle, OPCSandboxLib.GetObjectOPCTagResult Result)
        {
            Object TagObject;
            if (FObjects.TryGetValue(SMObjectHandle, out TagObject))
            {
                Result.ErrorCode = 0;
                Result.ObjectTag = TagObject.FullName;
            }
        }

        /// <summary>
        /// Applies a batch of property changes passed as parallel arrays that share one index. The
        /// Object found for the previous item is reused when the next handle matches, which skips a
        /// dictionary lookup. A failed lookup resets that cache to null. The flag bits choose which
        /// fields come from the sandbox: with only the value bit set, the property takes the new
        /// value but keeps its own timestamp and quality. Timestamps arrive as OLE Automation
        /// dates.
        /// </summary>
        private void OnChangePropertyDataEx(
                    Array SMObjectHandles,
                    Array Ids,
                    Array Handles,
                    Array Flags,
                    Array Values,
                    Array Timestamps,
                    Array Qualities)
        {
            var CallbackData = new System.Collections.Generic.List<CallbackDataEx>(SMObjectHandles.Length);
            Object Object = null;
            for (var I = 0; I < SMObjectHandles.Length; I++)
            {
                var Handle = (uint)Handles.GetValue(I);
                if ((Object != null && Object.SMHandle == Handle) || FObjects.TryGetValue(Handle, out Object))
                {
                    OPCBase.IProperty Property = Object.OPCBaseObject.PropertyByID(Convert.ToInt32(Ids.GetValue(I)));
                    if (Property != null)
                    {
                        var Flag = (uint)Flags.GetValue(I);
                        var Quality = (short)Qualities.GetValue(I);
                        DateTime Timestamp = DateTime.FromOADate((double)Timestamps.GetValue(I));
                        var Value = Values.GetValue(I);
                        var _quality = CallbackFlag.Quality(Flag) ? Quality : Property.Quality.Value;
                        var _timestamp = CallbackFlag.Timestamp(Flag) ? Timestamp : Property.Timestamp;
                        var _value = CallbackFlag.Value(Flag) ? Value : Property.Value;
                        // Passing this as the sender makes PropertyOnChanged ignore the change, so
                        // it is not sent back to the sandbox.
                        Property.Set(this, _value, _timestamp, _quality, CallbackFlag.Save(Flag));

                    }
                }
            }
        }

        /// <summary>
        /// Applies the same flag-driven update as OnChangePropertyDataEx, but the data arrives as
        /// ChangePropertyData items. Each item is resolved by its own handle, and items of any
        /// other type are skipped. Result.ErrorCode is set to 0 after the whole batch.
        /// </summary>
        private void FSandboxServer_OnChangePropertyData(uint SMObjectHandle, Array PropertyData, OPCSandboxLib.CallbackResult Result)
        {
            var CallbackData = new System.Collections.Generic.List<CallbackDataEx>(PropertyData.Length);
            Object Object = null;
            for (var I = 0; I < PropertyData.Length; I++)
            {
                var Data = PropertyData.GetValue(I) as OPCSandboxLib.ChangePropertyData;
                uint ID, Handle, Flag;
                object Value;
                DateTime Timestamp;
                short Quality;
                if (Data != null)
                {
                    Data.GetData(out ID, out Handle, out Flag, out Value, out Timestamp, out Quality);
                    if ((Object != null && Object.SMHandle == Handle) || FObjects.TryGetValue(Handle, out Object))
                    {
                        OPCBase.IProperty Property = Object.OPCBaseObject.PropertyByID((int)ID);
                        if (Property != null)
                        {
                            var _quality = CallbackFlag.Quality(Flag) ? Quality : Property.Quality.Value;
                            var _timestamp = CallbackFlag.Timestamp(Flag) ? Timestamp : Property.Timestamp;
                            var _value = CallbackFlag.Value(Flag) ? Value : Property.Value;
                            Property.Set(this, _value, _timestamp, _quality, CallbackFlag.Save(Flag));

                        }
                    }
                }
            }
            Result.ErrorCode = 0;
        }

        /// <summary>
        /// Turns raw command results into ObjectCommandResult entries and raises
        /// CommandsResultsRecieved with them. Each result is read through dynamic binding, and null
        /// entries or unknown handles are skipped. Arguments are keyed by PropertyType, so a second
        /// argument of the same type replaces the first. The event is raised even when no entry
        /// matched.
        /// </summary>
        private void FSandboxServer_OnCommandsResults(Array results)
        {
            if (CommandsResultsRecieved == null)
                return;

            var CommandsResultses = new System.Collections.Generic.List<ObjectCommandResult>(results.Length);
            for (var i = 0; i < results.Length; i++)
            {
                var commandResult = new ObjectCommandResult();

                dynamic result = results.GetValue(i);
                if (result != null && FObjects.TryGetValue(result.SMObjectHandle, out commandResult.SandboxObject))
                {
                    commandResult.Object = commandResult.SandboxObject.OPCBaseObject;
                    commandResult.Id = (int)result.CommandId;
                    commandResult.CommandType = (int)result.CommandType;
                    commandResult.Result = (CommandResult)(int)result.Result;
                    commandResult.ResultType = (int)result.ResultType;

                    uint argsCount = result.ArgsCount;
                    for (uint index = 0; index < argsCount; index++)
                    {
                        uint argType;
                        string argName;
                        object value = result.GetArg(index, out argType, out argName);
                        commandResult.Args[(Grid.PropertyType)argType] = value;
                    }
                    CommandsResultses.Add(commandResult);
                }
            }
            new CommandsResultsArgs(CommandsResultses).Raise(this, ref CommandsResultsRecieved);
        }

        /// <summary>
        /// Converts parallel measurement arrays into ObjectMeasure entries and raises
        /// MeasuresRecieved with them. The unboxing casts need elements boxed exactly as uint,
        /// double or byte, otherwise they throw InvalidCastException. Unknown object IDs are logged
        /// and skipped.
        /// </summary>
        private void FSandboxServer_OnMeasures(Array smObjectIds, Array types, Array intervalsTypes, Array values, Array valuesInterpretations, Array timesBegin, Array timesEnd, Array validities, Array sources)
        {
            if (MeasuresRecieved == null)
            {
                if (_logger.IsTraceEnabled)
                    _logger.Trace("Получены измерения, но нет обработчика");
                
                return;
            }

            var objectMeasures = new System.Collections.Generic.List<ObjectMeasure>(smObjectIds.Length);
            for (var i = 0; i < smObjectIds.Length; i++)
            {
                var objectMeasure = new ObjectMeasure();

                if (!FObjects.TryGetValue((uint)smObjectIds.GetValue(i), out objectMeasure.SandboxObject))
                {
                    _logger.Error("Получено измерение из песочницы, но не найден соответствующий объект в пространстве");
                    continue;
                }

                objectMeasure.Object = objectMeasure.SandboxObject.OPCBaseObject;

                objectMeasure.Measure.Type = (Grid.Measures.Type)(uint)types.GetValue(i);
                objectMeasure.Measure.IntervalType = (Grid.Measures.IntervalType)(uint)intervalsTypes.GetValue(i);

                objectMeasure.Measure.Value = (double)values.GetValue(i);
                
                objectMeasure.Measure.ValueInterpretation = (Grid.Measures.ValueInterpretation)(uint)valuesInterpretations.GetValue(i);
                objectMeasure.Measure.TimeBegin = DateTime.FromOADate((double)timesBegin.GetValue(i));
                objectMeasure.Measure.TimeEnd = DateTime.FromOADate((double)timesEnd.GetValue(i));
                objectMeasure.Measure.Validity = (Grid.Measures.Validity)(byte)validities.GetValue(i);
                objectMeasure.Measure.Source = (Grid.Measures.Source)(byte)sources.GetValue(i);

                objectMeasures.Add(objectMeasure);
            }
            new MeasuresArgs(objectMeasures).Raise(this, ref MeasuresRecieved);
        }

        /// <summary>
        /// Builds ObjectEvent entries from parallel arrays and raises EventsRecieved; unknown
        /// object IDs are skipped without logging.
        /// </summary>
        private void FSandboxServer_OnObjectEvents(Array smObjectIds, Array eventCodes, Array eventDatas, Array timestamps)
        {
            if (EventsRecieved == null)
                return;

            var objectEvents = new System.Collections.Generic.List<ObjectEvent>(smObjectIds.Length);
            // One UTC receive time is taken once and stamped on every event in the batch.
            var dateTimeUtcNow = DateTime.UtcNow;

            for (var i = 0; i < smObjectIds.Length; i++)
            {
                var objectEvent = new ObjectEvent();

                if (FObjects.TryGetValue((uint) smObjectIds.GetValue(i), out objectEvent.SandboxObject))
                {
                    objectEvent.Object = objectEvent.SandboxObject.OPCBaseObject;
                    objectEvent.Data = (double)eventDatas.GetValue(i);
                    objectEvent.Timestamp = DateTime.FromOADate((double)timestamps.GetValue(i));
                    objectEvent.EventCode = (int) eventCodes.GetValue(i);
                    objectEvent.RecievedTime = dateTimeUtcNow;
                    objectEvents.Add(objectEvent);
                }
            }

            new ObjectEventsArgs(objectEvents).Raise(this, ref EventsRecieved);
        }

        /// <summary>
        /// With Save true, a byte[] held by Result is stored in the plugin data property, and any
        /// other data type is ignored. With Save false, that property's value is handed back
        /// through Result. An unknown handle returns without setting ErrorCode; otherwise ErrorCode
        /// becomes 1, even when the property is missing.
        /// </summary>
        private void FSandboxServer_SaveReadData(uint SMObjectHandle, bool Save, OPCSandboxLib.SaveDataResult Result)
        {
            Object DataObject;
            if (!FObjects.TryGetValue(SMObjectHandle, out DataObject))
                return;
            OPCBase.IObject Object = DataObject.OPCBaseObject;
            if (Object != null)
            {
                OPCBase.IProperty DataProperty = Object.PropertyByID(PluginDataPropertyId);
                if (DataProperty != null)
                {
                    if (Save)
                    {
                        if (Result.Data is byte[])
                            DataProperty.Value = Result.Data as byte[];
                    }
                    else
                        Result.Data = DataProperty.Value;
                }
            }
            Result.ErrorCode = 1;
        }

        /// <summary>
        /// Lazily yields the descendants of Root in pre-order depth-first order, excluding Root
        /// itself. A root with children A (which has child A1) and B yields A, A1, B. A null root
        /// yields nothing.
        /// </summary>
        private System.Collections.Generic.IEnumerable<OPCBase.IObject> ObjectTreeEnumerator(OPCBase.IObject Root)
        {
            if (Root == null)
                yield break;
            foreach (var CObj in Root.Children)
            {
                yield return CObj;
                foreach (var GrandChild in ObjectTreeEnumerator(CObj))
                {
                    yield return GrandChild;
                }
            }
        }
        #endregion

        #region SandboxServer_OnDiagnosticEvent

        /// <summary>
        /// A negative handle means no object is involved, so sandboxObject stays null. The event
        /// code is cast straight to SelfDiagnosticCode. Convert.ToString turns null event data into
        /// an empty string.
        /// </summary>
        private void FSandboxServer_OnDiagnosticEvent(string moduleName, int eventCode, int smObjectHandle, object eventData)
        {
            var problematicObjectPath = string.Empty;
            Object sandboxObject = null;

            if (smObjectHandle >= 0)
                FObjects.TryGetValue((uint)smObjectHandle, out sandboxObject);

            var stringEvenData = Convert.ToString(eventData);
            
            this.RaiseSandboxRefusedEvent((SelfDiagnosticCode)eventCode, moduleName, stringEvenData, sandboxObject);
        }

        #endregion
    }
}
