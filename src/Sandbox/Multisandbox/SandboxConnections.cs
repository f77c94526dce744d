/*
 * Keeps one SandboxConnectionEx per plugins address space that OPCSyncWrapper builds from the grid
 * address space, keyed by that space's id. The constructor sets log paths on the communications
 * root, builds the wrapper and subscribes to its channel events. Run creates connections for the
 * spaces already present, while the ChannelAdded and SandboxRemoved handlers add and remove
 * connections later. Commands go in through PushCommand, which picks the owning connection, and
 * CancelCommand, which goes to every connection. Completions, events and measures from each
 * connection are re-raised through this class's own events, and Dispose unsubscribes, disposes the
 * wrapper and then each connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Grid;
using NLog;
using OPCBase;
using OPCSync;
using Grid.Commands;
using Thread.Utils;
using Valnevia.Journal.Client;
using ObjectType = Grid.ObjectType;

namespace Sandbox.Multisandbox
{
	public class SandboxConnections : ICommandManager, IDisposable
	{
        #region Private fields

        private string _pluginsPath;
        private string _pluginsLogs;
        private const string _valneviaDrvLogsDirName = "ValneviaDrv";
        /// <summary>
        /// Keyed by plugins address space id; adds and removals lock this dictionary because
        /// connections are created in parallel and removed on background tasks.
        /// </summary>
        private Dictionary<int, SandboxConnectionEx> _sandboxConnections;
	    private Grid.IAddressSpace _addressSpace;
        private OPCSyncWrapper _opcSync;
        private readonly Logger _logger;
        
        #endregion

        #region Event handlers

	    /// <summary>
	    /// Forwards with the originating connection as sender, so subscribers can tell which
	    /// sandbox finished the command.
	    /// </summary>
	    private void SandboxConnection_CommandsCompleted(object sender, CommandCompletedEventArgs e)
	    {
            e.Raise(sender, ref CommandCompleted);
	    }

        #endregion

        #region Public methods

        /// <summary>
        /// A command id alone does not show which sandbox holds the command, so the cancel is sent
        /// to every connection.
        /// </summary>
        public void CancelCommand(int id)
        {
            foreach (var connection in _sandboxConnections.Values)
            {
                connection.CancelCommand(id);
            }
        }

	    public void CancelCommand(IObjectCommand command)
        {
            foreach (var connection in _sandboxConnections.Values)
            {
                connection.CancelCommand(command);
            }
        }

        /// <summary>
        /// Lazy iterator: each connection is asked for its commands only when enumeration reaches
        /// it, one connection after another.
        /// </summary>
        public IEnumerable<IObjectCommand> GetCommands(string userId, IEnumerable<CommandType> types)
        {
            foreach (var connection in _sandboxConnections.Values)
            {
                foreach (var command in connection.GetCommands(userId, types))
                {
                    yield return command;
                }
            }
        }

        /// <summary>
        /// Routes to the connection whose plugins address space holds the command's OPC object (ids
        /// repeat between spaces); returns false when none does.
        /// </summary>
        public bool PushCommand(IObjectCommand command)
        {
            bool result = false;
            foreach (var connection in _sandboxConnections.Values)
            {
                // Matches only when the lookup returns the very same instance, not just an object
                // with an equal id.
                if (connection.PluginsAddressSpace.ObjectByID(command.Object.OpcObject.ID) == command.Object.OpcObject)
                    return connection.PushCommand(command);
            }
            return result;
        }

        public event EventHandler<CommandCompletedEventArgs> CommandCompleted;

        #endregion

        public SandboxConnections(Grid.IAddressSpace addressSpace, ObjectConsts communicationRootTypeId, string pluginsSearchPath, string pluginsLogsPath, int maxSandboxConnectionsCount)
        {
            _pluginsPath = pluginsSearchPath;
            _pluginsLogs = pluginsLogsPath;
		    _addressSpace = addressSpace;

            // Runs before OPCSyncWrapper is built, so the ValneviaDrv and KANAL log paths are already
            // set on the communications root when channel address spaces are made from it.
            ApplyValneviaDrvLogPath(_addressSpace.Root(ObjectConsts.CtgCommunications, false));

            _opcSync = new OPCSyncWrapper(_addressSpace, communicationRootTypeId, maxSandboxConnectionsCount);
            _sandboxConnections = new Dictionary<int, SandboxConnectionEx>();

            _logger = NLog.LogManager.GetCurrentClassLogger();

            // Subscribed after the wrapper is built, so spaces it already holds are not seen here
            // and are handled by Run instead.
            _opcSync.ChannelAdded += _opcSync_ChannelAdded;
            _opcSync.SandboxRemoved += _opcSync_SandboxRemoved;
        }

        /// <summary>
        /// Unsubscribes first so no channel event can create or delete a connection during
        /// teardown; connections are disposed only after the wrapper.
        /// </summary>
        public void Dispose()
        {
            _opcSync.ChannelAdded -= _opcSync_ChannelAdded;
            _opcSync.SandboxRemoved -= _opcSync_SandboxRemoved;

            _opcSync.Dispose();
            _opcSync = null;

            DeleteAllConnections();
            _sandboxConnections = null;
            _addressSpace = null;
        }

        public void Run()
        {
            CreateSandboxConnections();
        }

        public SandboxConnectionEx GetConnectionByChannelId(int channelId)
        {
            // First throws InvalidOperationException when no space contains the channel, and the
            // indexer throws KeyNotFoundException when that space has no connection yet.
            var addressSpaceId = _opcSync.PluginsAddressSpaces.First(a => a.ContainsChannel(channelId)).PluginsAddressSpaceId;
            return _sandboxConnections[addressSpaceId];
        }

        public List<OPCBase.IAddressSpace> ChannelsAddressSpaces
        {
            // Builds a new list on each call from the wrapper's current spaces.
            get { return _opcSync.PluginsAddressSpaces.Select(s => s.PluginsAddressSpace).ToList(); }
        }

        public event EventHandler<ChannelEventArgs> ChannelAdded;
        public event EventHandler<ObjectEventsArgsEx> EventsRecieved;
        public event EventHandler<MeasuresArgsEx> MeasuresRecieved;

        #region Opc events handlers

        private void _opcSync_ChannelAdded(object sender, ChannelEventArgs e)
        {
            // A connection is built only when the wrapper flags a new sandbox; otherwise only the
            // event is passed on. The description is the space id as text, e.g. id 7 gives "7".
            if (e.CreateNewSandboxConnection)
            {
                CreateSandboxConnection(e.AddressSpaceContext.PluginsAddressSpace, e.AddressSpaceContext.PluginsAddressSpaceId, string.Format("{0}", e.AddressSpaceContext.PluginsAddressSpaceId));
            }

            e.Raise(this, ref ChannelAdded);
        }

        private void _opcSync_SandboxRemoved(object sender, ChannelEventArgs e)
        {
            // Deletion runs on a thread-pool task, so this handler returns before the connection
            // is disposed; the channel name serves only the not-found log message.
            Task.Factory.StartNew(() => DeleteConnection(e.AddressSpaceContext.PluginsAddressSpaceId, e.ChannelName));
        }

        #endregion
        
        /// <summary>
        /// Creates, wires and runs the connection before storing it; Run and the timing happen
        /// outside the lock, which is held only for the Add. Dictionary.Add throws
        /// ArgumentException if the id is already present.
        /// </summary>
        private void CreateSandboxConnection(OPCBase.IAddressSpace pluginsAddressSpace, int addressSpaceId, string channelDescription)
        {
            var logTimer = Stopwatch.StartNew();
            logTimer.Start();

            var connection = new SandboxConnectionEx(_addressSpace, pluginsAddressSpace, _pluginsPath, _pluginsLogs, false, channelDescription);

            connection.CommandCompleted += SandboxConnection_CommandsCompleted;
            connection.EventsRecieved += SandboxConnection_EventsRecieved;
            connection.MeasuresRecieved += SandboxConnection_MeasuresRecieved;

            connection.Run();

            logTimer.Stop();

            _logger.Log(LogLevel.Info, string.Format("Загрузка библиотек драйверов для канала Id={0} Name={1} завершена за {2} мс.", addressSpaceId, channelDescription, logTimer.ElapsedMilliseconds));

            lock (_sandboxConnections)
            {
                _sandboxConnections.Add(addressSpaceId, connection);
            }
        }

        /// <summary>
        /// Sets the log directory property on the channel root's child with definition 4247 to
        /// &lt;plugins logs&gt;/&lt;sanitized channel description&gt;/ValneviaDrv.
        /// </summary>
        private void ApplyLogsPathsForChannel(OPCBase.IAddressSpace channelAddressSpace, string channelDescription)
        {
            const int debugObjId = 4247;
            const int logDirPropId = 197;
            // Takes the first root child with definition 4247 and writes property 197; e.g. logs
            // "C:\Logs" and description "ch:1" give "C:\Logs\ch-1\ValneviaDrv" on Windows.
            channelAddressSpace.Root.Children.FirstOrDefault(c => c.Definition.ID == debugObjId).PropertyByID(logDirPropId).Value = Path.Combine(_pluginsLogs, ReplaceUnallowableSymbolsInPath(channelDescription), _valneviaDrvLogsDirName);
        }

        /// <summary>
        /// Writes &lt;plugins logs&gt;/ValneviaDrv as the Value of the ValneviaDrv child, if any,
        /// and of every KANAL child; e.g. "D:\Logs" gives "D:\Logs\ValneviaDrv", with no channel
        /// folder.
        /// </summary>
        private void ApplyValneviaDrvLogPath(IObjectBase communicationRoot)
        {
            var valneviaDrvObj = communicationRoot.ChildOfType(ObjectConsts.ValneviaDrv, null);
            if (valneviaDrvObj != null)
            {
                valneviaDrvObj.Set(PropertyType.Value, Path.Combine(_pluginsLogs, _valneviaDrvLogsDirName));    
            }
            
            foreach (var kanal in communicationRoot.ChildrenOfType(ObjectType.KANAL))
            {
                kanal.Set(PropertyType.Value, Path.Combine(_pluginsLogs, _valneviaDrvLogsDirName));
            }
        }

        /// <summary>
        /// Builds one regex character class from the invalid file-name and path characters and
        /// replaces each match by '-' one for one, so "a&lt;&gt;b" becomes "a--b" and the length is
        /// kept.
        /// </summary>
        private string ReplaceUnallowableSymbolsInPath(string input)
        {
            var invalidSymbols = string.Concat(new string(Path.GetInvalidFileNameChars()), new string(Path.GetInvalidPathChars()));
            var invalidRegStr = Regex.Escape(invalidSymbols);

            var replaceSymbol = @"-";
            var regTitle = new Regex(string.Format("[{0}]", invalidRegStr));
            return regTitle.Replace(input, replaceSymbol);
        }

        private void CreateSandboxConnections()
        {
            // Connections for all current spaces are built concurrently, hence the lock in
            // CreateSandboxConnection; Parallel.ForEach returns once every body has run, and
            // exceptions surface as AggregateException.
            Parallel.ForEach(_opcSync.PluginsAddressSpaces, s => CreateSandboxConnection(s.PluginsAddressSpace, s.PluginsAddressSpaceId, string.Format("{0}", s.PluginsAddressSpaceId)));
        }

        void SandboxConnection_MeasuresRecieved(object sender, MeasuresArgsEx e)
        {
            e.Raise(sender, ref MeasuresRecieved);
        }

        void SandboxConnection_EventsRecieved(object sender, ObjectEventsArgsEx e)
        {
            e.Raise(sender, ref EventsRecieved);
        }

        /// <summary>
        /// Takes the connection out under the lock, then unsubscribes and disposes it after the
        /// lock is released. A missing id is only logged as an error.
        /// </summary>
        private void DeleteConnection(int addressSpaceId, string channelName)
        {
            bool connectionExist;
            SandboxConnectionEx connection;

            lock (_sandboxConnections)
            {
                connectionExist = _sandboxConnections.TryGetValue(addressSpaceId, out connection);
                if (connectionExist)
                {
                    _sandboxConnections.Remove(addressSpaceId);
                }
            }

            if (connectionExist)
            {
                connection.CommandCompleted -= SandboxConnection_CommandsCompleted;
                connection.EventsRecieved -= SandboxConnection_EventsRecieved;
                connection.MeasuresRecieved -= SandboxConnection_MeasuresRecieved;

                connection.Dispose();
            }
            else
            {
                _logger.Error(string.Format("Невозможно закрыть соединение с каналом Id={0} Name={1}. Не найден объект соединения", addressSpaceId, channelName));
            }
        }

        private void DeleteAllConnections()
        {
            // Detaches this object's handlers and disposes all connections concurrently; the
            // dictionary is cleared once Parallel.ForEach has finished.
            Parallel.ForEach(_sandboxConnections.Values, connection =>
                                                         {
                                                             connection.CommandCompleted -= SandboxConnection_CommandsCompleted;
                                                             connection.EventsRecieved -= SandboxConnection_EventsRecieved;
                                                             connection.MeasuresRecieved -= SandboxConnection_MeasuresRecieved;

                                                             connection.Dispose();
                                                         });

            _sandboxConnections.Clear();
        }
	}
}
