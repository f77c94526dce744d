// Stand-in for the sandbox server OPCSandboxLib.OPCSandBoxServer: the real one is an out-of-process
// COM server that loads the device driver plug-ins and talks to the meters, and can't be had here.
// This one runs in the process, as the class Sandbox.Host creates: it keeps the objects Host creates
// (each under a unique non-zero handle) with their property values, echoes property writes through
// OnChangePropertyDataEx, queues pushed commands and answers them through OnCommandsResults, and
// raises measures, object events, device-side property changes and diagnostics for created objects
// when asked (the methods under "Device side"). Its plug-ins drive every object type of the plug-ins
// dictionary it is handed. Device commands are answered in one place, AnswerCommand: by the handler
// registered for the target's object type (a simulated meter), else by the plain answer (a cancel
// cancels the pending command, any other command is accepted and done). A property write is also
// handed to PropertyWritten, where the simulated DLMS meters (SimulatedMeter) answer the command
// packets the configurator writes into its agents. Events are raised from one
// thread at a time, in order. ProcessID is 0, since there is no process of its own: the id never
// names a running process, so Host.Kill kills nothing. After Crash() every call throws, as calls to
// a dead COM server do, and nothing more is raised.
namespace OPCSandboxLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;

    /// <summary>
    /// Answers a command pushed to an object of a registered type; returns false to leave it to the
    /// plain answer. It may answer later through server.Answer, or leave the command pending.
    /// </summary>
    public delegate bool CommandHandler(OPCSandBoxServer server, SandboxCommand command);

    /// <summary>
    /// Hears a property write to a created object, after the value is stored and echoed.
    /// </summary>
    public delegate void PropertyWriteHandler(OPCSandBoxServer server, SandboxObject target, uint propertyId, object value);

    public class OPCSandBoxServer : ObjectsFactory
    {
        private const uint CancelCommandTypeId = 700003;
        private const int CommandStateResultType = 0;
        private const uint ProgressArg = 1351, StateArg = 646;
        private const uint FlagValue = 2, FlagSave = 8, FlagQuality = 16, FlagTimestamp = 32;
        private const short GoodQuality = 192;

        private static readonly Dictionary<Tuple<uint, uint>, CommandHandler> Handlers = new Dictionary<Tuple<uint, uint>, CommandHandler>();
        private readonly Dictionary<uint, SandboxObject> _objects = new Dictionary<uint, SandboxObject>();
        private readonly List<ObjectTypeInfo> _types = new List<ObjectTypeInfo>();
        private readonly List<SandboxCommand> _pending = new List<SandboxCommand>();
        private readonly Queue<Action> _raises = new Queue<Action>();
        private bool _raising;
        private uint _lastHandle;
        private volatile bool _crashed;
        private string _pluginsPath = string.Empty;

        static OPCSandBoxServer()
        {
            MinerDevices.Register();
        }

        /// <summary>
        /// Raised by every server once its plug-ins are loaded (sender: the server), so that a
        /// caller can play the devices behind it.
        /// </summary>
        public static event EventHandler Started;

        /// <summary>
        /// Raised on the event thread for every property write, so that a simulated device answers
        /// what its client writes; the DLMS meters of SimulatedMeter listen from the start.
        /// </summary>
        public static event PropertyWriteHandler PropertyWritten = SimulatedMeter.Write;

        public event _IOPCSandBoxServerEvents_GetObjectOPCTagEventHandler GetObjectOPCTag;
        public event _IOPCSandBoxServerEvents_OnChangePropertyDataEventHandler OnChangePropertyData;
        public event _IOPCSandBoxServerEvents_OnChangePropertyDataExEventHandler OnChangePropertyDataEx;
        public event _IOPCSandBoxServerEvents_OnCommandsResultsEventHandler OnCommandsResults;
        public event _IOPCSandBoxServerEvents_OnDiagnosticEventEventHandler OnDiagnosticEvent;
        public event _IOPCSandBoxServerEvents_OnMeasuresEventHandler OnMeasures;
        public event _IOPCSandBoxServerEvents_OnObjectEventsEventHandler OnObjectEvents;
        public event _IOPCSandBoxServerEvents_SaveReadDataEventHandler SaveReadData;

        /// <summary>
        /// Sets the handler that answers commands to objects of the type (OPCBase.ObjectType) and
        /// subtype (the definition's UserID), in every server.
        /// </summary>
        public static void RegisterDevice(OPCBase.ObjectType type, int subType, CommandHandler handler)
        {
            lock (Handlers)
                Handlers[Tuple.Create((uint)type, (uint)subType)] = handler;
        }

        public uint ProcessID
        {
            get { Alive(); return 0; }
        }

        public ObjectsFactory Factory
        {
            get { Alive(); return this; }
        }

        public uint ObjectTypesCount
        {
            get { Alive(); return (uint)_types.Count; }
        }

        public ObjectTypeInfo GetObjectTypeByIndex(uint Index)
        {
            Alive();
            return _types[(int)Index];
        }

        public string PluginsPath
        {
            get { return _pluginsPath; }
        }

        /// <summary>
        /// The created objects, by their sandbox handle.
        /// </summary>
        public IList<SandboxObject> Objects
        {
            get { lock (_objects) return _objects.Values.ToList(); }
        }

        /// <summary>
        /// Loads the plug-ins: one object type for each kind (type, UserID) of the dictionary's
        /// object definitions.
        /// </summary>
        public void LoadPlugins(string PluginsPath, OPCBase.IDictionary PluginsDictionary)
        {
            Alive();
            _pluginsPath = PluginsPath ?? string.Empty;
            var definitions = (PluginsDictionary as OPCBase.PluginsDictionary)?.Objects ?? new List<OPCBase.IObjectDefinition> { PluginsDictionary.Root };
            foreach (var definition in definitions.Where(d => d != null))
            {
                if (!_types.Any(t => t.Type == (uint)definition.Type && t.SubType == (uint)definition.UserID))
                    _types.Add(new TypeInfo { Type = (uint)definition.Type, SubType = (uint)definition.UserID, DebugFileName = definition.Name });
            }
            Started?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Creates an object under the parent's handle (0: at the top) with the given property
        /// values. SBHandle stays 0 when no plug-in drives the type or the parent is unknown.
        /// </summary>
        public void CreateObjectFast(string Name, uint SMObjectHandle, uint Type, uint SubType, uint Number, uint ModelObjectID,
            uint ParentSBHandle, uint OPCObjectID, uint LogFileHandle, string LogsPath, string TracePath, string LogName,
            string SystemName, ObjectMsgSystem MsgSystem, Array PropIDs, Array PropValues, Array PropTimestamps, Array PropQualities,
            out uint SBHandle, out string ModelID)
        {
            Alive();
            SBHandle = 0;
            ModelID = string.Empty;
            lock (_objects)
            {
                if (!_types.Any(t => t.Type == Type && t.SubType == SubType) || (ParentSBHandle != 0 && !_objects.ContainsKey(ParentSBHandle)))
                    return;
                var created = new SandboxObject(++_lastHandle, SMObjectHandle, Name, Type, SubType, Number, ParentSBHandle);
                for (var i = 0; i < PropIDs.Length; i++)
                    created.Values[(uint)PropIDs.GetValue(i)] = PropValues.GetValue(i);
                _objects.Add(created.SBHandle, created);
                SBHandle = created.SBHandle;
                ModelID = ModelObjectID.ToString();
            }
        }

        /// <summary>
        /// Notes the properties of the object that its client follows.
        /// </summary>
        public void PrepareGroupFast(uint SBHandle, Array PropIDs, out string ResultID)
        {
            var target = Find(SBHandle);
            lock (_objects)
                target.Group.UnionWith(PropIDs.Cast<uint>());
            ResultID = SBHandle.ToString();
        }

        /// <summary>
        /// Stores the written value and echoes it back as a change of the property.
        /// </summary>
        public void SetTagDataEx(SetTagData Data, out string Error)
        {
            Alive();
            SandboxObject target;
            lock (_objects)
                _objects.TryGetValue(Data.SBObjectHandle, out target);
            if (target == null)
            {
                Error = string.Format("Объект с описателем {0} не найден", Data.SBObjectHandle);
                return;
            }
            Error = string.Empty;
            Report(target, Data.ID, Data.Value, Data.Timestamp, Data.Quality, FlagValue | FlagQuality | FlagTimestamp);
            Post(() => PropertyWritten?.Invoke(this, target, Data.ID, Data.Value));
        }

        /// <summary>
        /// Queues the command (Result ocrQueued) and answers it on the event thread; a command to
        /// an unknown object fails at once.
        /// </summary>
        public void PushObjectCommand(ObjectCommand Command)
        {
            Alive();
            var command = (SandboxCommand)Command;
            lock (_objects)
                _objects.TryGetValue(command.SBHandle, out command.Target);
            if (command.Target == null)
            {
                command.Result = ObjectCommandResult.ocrFailed;
                return;
            }
            command.Result = ObjectCommandResult.ocrQueued;
            lock (_pending)
                _pending.Add(command);
            Post(() => AnswerCommand(command));
        }

        /// <summary>
        /// Removes the object with its children and their pending commands.
        /// </summary>
        public void DestroyObject(uint SBHandle, out string Error)
        {
            Alive();
            lock (_objects)
            {
                Error = _objects.Remove(SBHandle) ? string.Empty : string.Format("Объект с описателем {0} не найден", SBHandle);
                foreach (var child in _objects.Values.Where(o => o.ParentSBHandle == SBHandle).ToList())
                    DestroyObject(child.SBHandle, out _);
            }
            lock (_pending)
                _pending.RemoveAll(c => c.SBHandle == SBHandle);
        }

        SetTagData ObjectsFactory.CreateSetTagData()
        {
            return new TagData();
        }

        ObjectCommand ObjectsFactory.CreateObjectCommand(uint TypeID, uint CommandID, uint SBHandle, uint Period)
        {
            return new SandboxCommand(TypeID, CommandID, SBHandle, Period);
        }

        #region Device side

        /// <summary>
        /// Answers a command: raises its result with the arguments (property type, value); a final
        /// result (not queued, not processing) ends the command.
        /// </summary>
        public void Answer(SandboxCommand command, ObjectCommandResult result, int resultType, IDictionary<uint, object> args)
        {
            if (result != ObjectCommandResult.ocrQueued && result != ObjectCommandResult.ocrProcessing)
            {
                lock (_pending)
                    _pending.Remove(command);
            }
            var item = new CommandResultItem(command, result, resultType, args);
            Post(() => OnCommandsResults?.Invoke(new object[] { item }));
        }

        /// <summary>
        /// The commands pushed and not yet finished.
        /// </summary>
        public IList<SandboxCommand> PendingCommands
        {
            get { lock (_pending) return _pending.ToList(); }
        }

        /// <summary>
        /// A value the device reports for a property of the created object with the client's id.
        /// </summary>
        public void ChangeProperty(uint SMObjectHandle, uint PropertyID, object Value)
        {
            Report(FindByClientId(SMObjectHandle), PropertyID, Value, DateTime.Now, GoodQuality, FlagValue | FlagSave | FlagQuality | FlagTimestamp);
        }

        public void RaiseMeasure(uint SMObjectHandle, uint Type, uint IntervalType, double Value, uint Interpretation,
            DateTime TimeBegin, DateTime TimeEnd, byte Validity, byte Source)
        {
            FindByClientId(SMObjectHandle);
            Post(() => OnMeasures?.Invoke(new[] { SMObjectHandle }, new[] { Type }, new[] { IntervalType }, new[] { Value }, new[] { Interpretation },
                new[] { TimeBegin.ToOADate() }, new[] { TimeEnd.ToOADate() }, new[] { Validity }, new[] { Source }));
        }

        /// <summary>
        /// Measures of one type of the object in one batch: each reading is (begin, end, value).
        /// </summary>
        public void RaiseMeasures(uint SMObjectHandle, uint Type, uint IntervalType, uint Interpretation, IList<Tuple<DateTime, DateTime, double>> Readings)
        {
            FindByClientId(SMObjectHandle);
            int n = Readings.Count;
            Post(() => OnMeasures?.Invoke(Enumerable.Repeat(SMObjectHandle, n).ToArray(), Enumerable.Repeat(Type, n).ToArray(),
                Enumerable.Repeat(IntervalType, n).ToArray(), Readings.Select(r => r.Item3).ToArray(), Enumerable.Repeat(Interpretation, n).ToArray(),
                Readings.Select(r => r.Item1.ToOADate()).ToArray(), Readings.Select(r => r.Item2.ToOADate()).ToArray(), new byte[n], new byte[n]));
        }

        public void RaiseObjectEvent(uint SMObjectHandle, int EventCode, double Data, DateTime Timestamp)
        {
            FindByClientId(SMObjectHandle);
            Post(() => OnObjectEvents?.Invoke(new[] { SMObjectHandle }, new[] { EventCode }, new[] { Data }, new[] { Timestamp.ToOADate() }));
        }

        /// <summary>
        /// A diagnostic of the plug-in host (a SelfDiagnosticCode), about the object with the client's
        /// id, or -1 for none.
        /// </summary>
        public void ReportDiagnostic(int Code, int SMObjectHandle, object Data)
        {
            Alive();
            Post(() => OnDiagnosticEvent?.Invoke(_pluginsPath, Code, SMObjectHandle, Data));
        }

        /// <summary>
        /// The server process dies: from now on every call throws and nothing is raised.
        /// </summary>
        public void Crash()
        {
            _crashed = true;
        }

        #endregion

        /// <summary>
        /// The one place that answers device commands.
        /// </summary>
        private void AnswerCommand(SandboxCommand command)
        {
            CommandHandler handler;
            lock (Handlers)
                Handlers.TryGetValue(Tuple.Create(command.Target.Type, command.Target.SubType), out handler);
            if (handler != null && handler(this, command))
                return;
            if (command.TypeId != CancelCommandTypeId)
            {
                Answer(command, ObjectCommandResult.ocrSuccessed, CommandStateResultType,
                    new Dictionary<uint, object> { { ProgressArg, 1d }, { StateArg, "Выполнено" } });
                return;
            }
            lock (_pending)
                _pending.Remove(command);
            var cancelled = PendingCommands.FirstOrDefault(c => c.CommandId == command.CommandId && c.SBHandle == command.SBHandle);
            if (cancelled != null)
                Answer(cancelled, ObjectCommandResult.ocrCanceled, CommandStateResultType,
                    new Dictionary<uint, object> { { ProgressArg, 1d }, { StateArg, "Отменена" } });
        }

        private void Report(SandboxObject target, uint propertyId, object value, DateTime timestamp, short quality, uint flags)
        {
            lock (_objects)
                target.Values[propertyId] = value;
            Post(() => OnChangePropertyDataEx?.Invoke(new[] { target.SMHandle }, new[] { propertyId }, new[] { target.SMHandle }, new[] { flags },
                new[] { value }, new[] { timestamp.ToOADate() }, new[] { quality }));
        }

        private SandboxObject Find(uint sbHandle)
        {
            Alive();
            lock (_objects)
            {
                SandboxObject found;
                if (_objects.TryGetValue(sbHandle, out found))
                    return found;
            }
            throw new ArgumentException(string.Format("Объект с описателем {0} не найден", sbHandle));
        }

        private SandboxObject FindByClientId(uint smHandle)
        {
            Alive();
            lock (_objects)
                return _objects.Values.FirstOrDefault(o => o.SMHandle == smHandle)
                    ?? throw new ArgumentException(string.Format("Объект {0} не создан", smHandle));
        }

        private void Alive()
        {
            if (_crashed)
                throw new COMException("Сервер RPC недоступен", unchecked((int)0x800706BA));
        }

        /// <summary>
        /// Raises events one after another on one worker; a handler's exception goes back to the
        /// server, as a failed COM call does, and the next event is still raised.
        /// </summary>
        private void Post(Action raise)
        {
            lock (_raises)
            {
                _raises.Enqueue(raise);
                if (_raising)
                    return;
                _raising = true;
            }
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    Action next;
                    lock (_raises)
                    {
                        if (_raises.Count == 0)
                        {
                            _raising = false;
                            return;
                        }
                        next = _raises.Dequeue();
                    }
                    try
                    {
                        if (!_crashed)
                            next();
                    }
                    catch (Exception)
                    {
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }

        private class TypeInfo : ObjectTypeInfo
        {
            public uint Type { get; set; }
            public uint SubType { get; set; }
            public string DebugFileName { get; set; }
        }

        private class TagData : SetTagData
        {
            public uint ID { get; set; }
            public short Quality { get; set; }
            public uint SBObjectHandle { get; set; }
            public DateTime Timestamp { get; set; }
            public object Value { get; set; }
        }
    }

    /// <summary>
    /// An object created in the sandbox: its handle there, its client's id (SMHandle), its type and
    /// the last value of each property.
    /// </summary>
    public class SandboxObject
    {
        public SandboxObject(uint sbHandle, uint smHandle, string name, uint type, uint subType, uint number, uint parentSBHandle)
        {
            SBHandle = sbHandle;
            SMHandle = smHandle;
            Name = name;
            Type = type;
            SubType = subType;
            Number = number;
            ParentSBHandle = parentSBHandle;
        }

        public uint SBHandle { get; }
        public uint SMHandle { get; }
        public string Name { get; }
        public uint Type { get; }
        public uint SubType { get; }
        public uint Number { get; }
        public uint ParentSBHandle { get; }
        public Dictionary<uint, object> Values { get; } = new Dictionary<uint, object>();
        public HashSet<uint> Group { get; } = new HashSet<uint>();
    }

    /// <summary>
    /// A command pushed to the sandbox, with its arguments (property type, name, value).
    /// </summary>
    public class SandboxCommand : ObjectCommand
    {
        internal SandboxObject Target;

        public SandboxCommand(uint typeId, uint commandId, uint sbHandle, uint period)
        {
            TypeId = typeId;
            CommandId = commandId;
            SBHandle = sbHandle;
            Period = period;
        }

        public uint TypeId { get; }
        public uint CommandId { get; }
        public uint SBHandle { get; }
        public uint Period { get; }
        public SandboxObject Object => Target;
        public List<Tuple<uint, string, object>> Args { get; } = new List<Tuple<uint, string, object>>();
        public ObjectCommandResult Result { get; internal set; }

        public void AddArg(uint Type, string Name, object Value)
        {
            Args.Add(Tuple.Create(Type, Name, Value));
        }
    }

    /// <summary>
    /// One command result as the client reads it (late bound, so public): the client's object id,
    /// the command's id and type, the result, the result type and the arguments.
    /// </summary>
    public class CommandResultItem
    {
        private readonly List<KeyValuePair<uint, object>> _args;

        public CommandResultItem(SandboxCommand command, ObjectCommandResult result, int resultType, IDictionary<uint, object> args)
        {
            SMObjectHandle = command.Target.SMHandle;
            CommandId = command.CommandId;
            CommandType = command.TypeId;
            Result = result;
            ResultType = resultType;
            _args = args.ToList();
        }

        public uint SMObjectHandle { get; }
        public uint CommandId { get; }
        public uint CommandType { get; }
        public ObjectCommandResult Result { get; }
        public int ResultType { get; }
        public uint ArgsCount => (uint)_args.Count;

        public object GetArg(uint Index, out uint PropertyType, out string Name)
        {
            PropertyType = _args[(int)Index].Key;
            Name = PropertyType.ToString();
            return _args[(int)Index].Value;
        }
    }
}
