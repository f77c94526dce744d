/*
 * Tests SandboxConnections against sandbox servers that start in-process. Each test instance
 * builds an in-memory address space with a communications root, two channels and an agent. It
 * subscribes to the static OPCSandBoxServer.Started event and keeps only servers whose plug-ins
 * path matches its own. Tests call Run to start the connections with a given sandbox count, then
 * watch those servers through the queue, polling with HostTests.Until for results that arrive
 * asynchronously. Dispose unsubscribes and disposes the connections.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Grid.Commands;
using OPCSandboxLib;
using Sandbox;
using Sandbox.Multisandbox;
using Thread.Utils;
using Xunit;

namespace Grid.Tests.Sandbox
{
    /// <summary>
    /// The model mirrored into plug-ins spaces and run in sandboxes (the stand-in server), on the
    /// shipped dictionary: the communications root with an RS-232 channel holding the МИР С-04
    /// agent, whose device hangs under the external devices, and a TCP channel.
    /// </summary>
    public class SandboxConnectionsTests : IDisposable
    {
        /// <summary>
        /// Builds each object with a fresh id and handle from ObjectIdGenerator, so every object
        /// added to _space gets its own identity.
        /// </summary>
        private class ObjectFactory : IObjectFactory
        {
            public IObjectBase CreateInstance(IAddressSpace addressSpace, IObjectDefinition definition, Source source)
            {
                return new Object(new SlimSyncFactory(), ObjectIdGenerator.GetId(), ObjectIdGenerator.GetHandle(), definition, source);
            }
        }

        /// <summary>
        /// Unique per instance, because Started is static and other tests may start servers at the
        /// same time; OnStarted keeps only servers whose PluginsPath equals this value.
        /// </summary>
        private readonly string _pluginsPath = Guid.NewGuid().ToString();
        /// <summary>
        /// Filled from the Started handler and read while polling, so it is a concurrent queue;
        /// enqueue order is start order, which lets the crash test take Last as the restarted
        /// server.
        /// </summary>
        private readonly ConcurrentQueue<OPCSandBoxServer> _servers = new ConcurrentQueue<OPCSandBoxServer>();
        private readonly AddressSpace _space;
        private readonly IObjectBase _communications, _channel, _agent, _tcp;
        /// <summary>
        /// Set only by Run, so it stays null in tests that never call Run.
        /// </summary>
        private SandboxConnections _connections;

        public SandboxConnectionsTests()
        {
            // Subscribed before any Run, so the first servers are caught; Dispose must remove it
            // because the event is static.
            OPCSandBoxServer.Started += OnStarted;
            var dictionary = new Dictionary();
            dictionary.Load();
            _space = new AddressSpaceInMemory(dictionary, new ObjectFactory(), new PropertyFactory());
            _communications = _space.AddObject(null, (int)ObjectConsts.CtgCommunications);
            _channel = _space.AddObject(_communications, 500019);
            _agent = _space.AddObject(_channel, 500004);
            // Adds object 502000 at the root with a 500006 child, then links the agent to that
            // child through Relation.OwnedByAgent.
            _space.AddLink(_agent, _space.AddObject(_space.AddObject(null, 502000), 500006), Relation.OwnedByAgent);
            // A second channel under the root, with no agent until the routing test adds one.
            _tcp = _space.AddObject(_communications, 500017);
        }

        public void Dispose()
        {
            OPCSandBoxServer.Started -= OnStarted;
            // Null-conditional because not every test calls Run.
            _connections?.Dispose();
        }

        private void OnStarted(object sender, EventArgs e)
        {
            if (((OPCSandBoxServer)sender).PluginsPath == _pluginsPath)
                _servers.Enqueue((OPCSandBoxServer)sender);
        }

        private SandboxConnections Run(int sandboxes)
        {
            // The last argument caps how many sandboxes the channels are spread over; the servers
            // those sandboxes start reach _servers through OnStarted.
            _connections = new SandboxConnections(_space, ObjectConsts.CtgCommunications, _pluginsPath, "logs", sandboxes);
            _connections.Run();
            return _connections;
        }

        /// <summary>The server that holds the channel (plug-ins spaces may repeat ids, so the kind is matched too).</summary>
        private OPCSandBoxServer ServerOf(IObjectBase channel)
        {
            OPCBase.IObject line = channel.OpcObject;
            // Single throws if no server, or more than one server, holds an object with both the
            // channel's handle and its definition's UserID.
            return _servers.Single(s => s.Objects.Any(o => o.SMHandle == (uint)line.ID && o.SubType == (uint)line.Definition.UserID));
        }

        [Fact]
        public void MirrorsTheChannelsAndDevicesAndCarriesValuesBothWays()
        {
            Run(1);
            OPCBase.IObject line = _channel.OpcObject, meter = _agent.OpcObject;
            Assert.Same(line, meter.Parent);
            // With one sandbox there is a single channels space, and the mirrored channel hangs
            // directly under its root.
            Assert.Equal(_connections.ChannelsAddressSpaces.Single().Root, line.Parent);
            Assert.Same(_agent, meter.Tag);
            var server = _servers.Single();
            Assert.Equal(3, server.Objects.Count);

            IPropertyBase activity = _agent[PropertyType.Activity];
            // The Activity property's mirrored counterpart belongs to the mirrored meter object.
            Assert.Same(meter, ((OPCBase.IProperty)activity.OpcProperty).Owner);
            activity.Set(true, DateTime.Now, Quality.Good);
            var created = server.Objects.Single(o => o.SMHandle == (uint)meter.ID);
            // A value set on the model side must reach the server, where it is stored under key 65
            // of the meter's object.
            HostTests.Until(() => Equals(created.Values[65], true));

            // The reverse direction: a change made by the server to 65 on the meter must come back
            // as the Activity value.
            server.ChangeProperty((uint)meter.ID, 65, false);
            HostTests.Until(() => Equals(activity.Value, false));
        }

        [Fact]
        public void AModuleWhoseNumberIsTakenIsNamedByTheFreeNumberItGets()
        {
            // Runs no sandbox: SimpleSync adds the objects straight into a loaded plug-ins space.
            var plugins = new OPCBase.PluginsAddressSpaceStub();
            plugins.Load(_space.Dictionary.PluginsDictionary);
            var sync = new OPCSync.SimpleSync(_space.Dictionary, plugins);
            IObjectBase spodes = _space.AddObject(_channel, 900020);
            _agent.SetNumber(1);
            spodes.SetNumber(1);
            string fullName, error;
            // Added in order, so the agent takes number 1 first and the second module, also
            // numbered 1, collides with it.
            foreach (var added in new[] { _channel, _agent, spodes })
                Assert.True(sync.AddObject(added, out fullName, out error), error);
            // The module moves to the next free number, 2, and its name carries that number padded
            // to three digits.
            Assert.Equal(new object[] { 2, "СПОДЭС_002" }, new object[] { spodes.OpcObject.Number, spodes.OpcObject.Name });
        }

        [Fact]
        public void CommandsCompleteWithTheServersResultAndACancelReachesIt()
        {
            Run(2);
            var completed = new ConcurrentQueue<IObjectCommand>();
            _connections.CommandCompleted += (s, e) => completed.Enqueue(e.Command);

            IObjectCommand command = ObjectCommandFactory.Create(_space, _agent, CommandType.QueryByInterval);
            Assert.True(_connections.PushCommand(command));
            HostTests.Until(() => completed.Contains(command));
            Assert.Equal(CommandResult.Successed, command.Result);
            Assert.Equal(1d, command.Progress);

            // The meter keeps the next command pending until it is cancelled.
            var server = ServerOf(_channel);
            OPCSandBoxServer.RegisterDevice(OPCBase.ObjectType.Module, 500004,
                (s, c) => s == server && c.TypeId == (uint)CommandType.QueryByInterval);
            IObjectCommand pending = ObjectCommandFactory.Create(_space, _agent, CommandType.QueryByInterval);
            _connections.PushCommand(pending);
            // Waits until the server lists the command, so the cancel is sent to a command the
            // server really holds; until then its Result is Queued.
            HostTests.Until(() => server.PendingCommands.Any(c => c.CommandId == (uint)pending.Id));
            Assert.Equal(CommandResult.Queued, pending.Result);
            _connections.CancelCommand(pending);
            HostTests.Until(() => completed.Contains(pending));
            Assert.Equal(CommandResult.Canceled, pending.Result);
            // After the cancel the server has dropped the command, not only the client side.
            Assert.Empty(server.PendingCommands);
        }

        [Fact]
        public void MeasuresAndEventsArriveWithTheModelsObjects()
        {
            Run(1);
            var measures = new ConcurrentQueue<Grid.Measures.ObjectMeasure>();
            var events = new ConcurrentQueue<Grid.Events.EventBase>();
            // Each event delivers a batch, and every item is queued so the counts can be polled.
            _connections.MeasuresRecieved += (s, e) => { foreach (var m in e.Measures) measures.Enqueue(m); };
            _connections.EventsRecieved += (s, e) => { foreach (var v in e.Events) events.Enqueue(v); };
            var server = _servers.Single();
            uint meter = (uint)_agent.OpcObject.ID;

            server.RaiseMeasure(meter, 1, 2, 230.5, 0, new DateTime(2024, 3, 7), new DateTime(2024, 3, 7, 0, 30, 0), 0, 0);
            server.RaiseObjectEvent(meter, 500006, 1, new DateTime(2024, 3, 7, 1, 0, 0));
            HostTests.Until(() => measures.Count == 1 && events.Count == 1);

            // Measures and events map back to the model's agent, not to its mirrored object.
            Assert.Same(_agent, measures.Single().Object);
            Assert.Equal(230.5, measures.Single().Measure.Value);
            var evt = events.Single();
            Assert.Same(_agent, evt.Source);
            Assert.Equal(500006, evt.EventObjectType.ID);
            Assert.Equal(new DateTime(2024, 3, 7, 1, 0, 0), evt.TimeEvent);
        }

        [Fact]
        public void ACrashRestartsTheConnection()
        {
            Run(1);
            var connection = _connections.GetConnectionByChannelId(_channel.Id);
            var restarted = 0;
            // Counts restarts, so the wait ends after exactly one.
            connection.SandboxRestarted += (s, e) => restarted++;
            Host crashed = connection.Sandbox;

            // A new server starts with the same plug-ins path, which makes _servers hold two and
            // puts the new one last.
            _servers.Single().Crash();
            HostTests.Until(() => restarted == 1);

            Assert.NotSame(crashed, connection.Sandbox);
            Assert.Equal(2, _servers.Count);
            // The restarted server holds the agent again, so the model was mirrored anew.
            Assert.Contains(_servers.Last().Objects, o => o.SMHandle == (uint)_agent.OpcObject.ID);
        }

        [Fact]
        public void SpreadsChannelsOverAtMostTheConfiguredSandboxesAndRoutesCommandsToTheirs()
        {
            Run(2);
            Assert.Equal(2, _servers.Count);
            // A channel added after Run starts no third sandbox or space and lands on the server
            // that already holds _channel.
            IObjectBase third = _space.AddObject(_communications, 500019);
            Assert.Equal(2, _connections.ChannelsAddressSpaces.Count);
            Assert.Equal(2, _servers.Count);
            Assert.Same(ServerOf(_channel), ServerOf(third));

            IObjectBase agent = _space.AddObject(_tcp, 500004);
            var server = ServerOf(_tcp);
            // The two channels first added were spread over the two sandboxes.
            Assert.NotSame(server, ServerOf(_channel));
            var routed = new ConcurrentQueue<uint>();
            OPCSandBoxServer.RegisterDevice(OPCBase.ObjectType.Module, 500004, (s, c) =>
            {
                if (s == server) routed.Enqueue(c.CommandId);
                // Returns false, so the command is not held and completes; the handler only
                // records ids seen by the TCP channel's server.
                return false;
            });
            IObjectCommand command = ObjectCommandFactory.Create(_space, agent, CommandType.QueryByInterval);
            _connections.PushCommand(command);
            HostTests.Until(() => command.Result == CommandResult.Successed);
            // That server saw exactly this one command, once.
            Assert.Equal(new[] { (uint)command.Id }, routed);
        }
    }
}
