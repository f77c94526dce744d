/*
 * Exercises the data miner against the model dictionary: each test builds an address space, either
 * in memory or written to the test PostgreSQL database, adds one channel with meter agents through
 * MobileChannel, and then drives one part of the miner: the device scanner, the holes killer, the
 * whole service, plugin start, or the automatic time setter. Where a sandbox server is needed,
 * SandboxConnections starts it over the space so the simulated meters answer. Elsewhere the
 * command managers and storages are Moq mocks, and the test inspects the commands pushed to them
 * or raises their events by hand. Until polls for results that arrive on other threads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using AddressSpaceStorage;
using Grid.Commands;
using Grid.DataMiner;
using Grid.DataMiner.Plugins;
using Grid.DataMiner.Plugins.AutoTimeSetterPlugin;
using Grid.Measures;
using Grid.Tests.Storage;
using Moq;
using Npgsql;
using OPCSandboxLib;
using Sandbox.Multisandbox;
using Xunit;

namespace Grid.Tests.DataMiner
{
    /// <summary>
    /// The miner on the shipped dictionary: the RS-232 channel of the communications root is mobile
    /// (it holds the ZigBee coordinator) and holds two SPODES meters (agents owning devices under the
    /// external devices), which the stand-in plays.
    /// </summary>
    [Collection("PostgreSQL")]
    public class MinerTests : IDisposable
    {
        /// <summary>
        /// Owned by this test instance. xUnit builds a new instance for each test and calls Dispose
        /// after it, so each test gets its own database object.
        /// </summary>
        private readonly PostgresDatabase _db = new PostgresDatabase();
        private readonly Dictionary _dictionary = new Dictionary();
        /// <summary>
        /// Set only by the tests that start sandbox servers and null in the others, which is why
        /// Dispose uses the null-conditional call.
        /// </summary>
        private SandboxConnections _connections;

        public MinerTests()
        {
            // Must be loaded before Space runs, since Space hands the dictionary to both the
            // object factory and the address space.
            _dictionary.Load();
        }

        public void Dispose()
        {
            _connections?.Dispose();
            _db.Dispose();
        }

        private AddressSpace Space(IAddressSpaceStorage storage)
        {
            var factory = new VELRENIA.Model.ObjectFactory(_dictionary);
            // A null storage gives an in-memory space for tests that never read the database.
            // Otherwise objects go through the given storage with InstantStoreStrategy, so a
            // service started on the same database can find them.
            return storage == null ? new AddressSpaceInMemory(_dictionary, factory, new PropertyFactory())
                : new AddressSpace(_dictionary, factory, new PropertyFactory(), storage, new InstantStoreStrategy(storage));
        }

        /// <summary>
        /// The channel with its coordinator and the meters' agents, each with its serial number and
        /// a number after the coordinator's 1 (the channel's modules share one numbering).
        /// </summary>
        private static IObjectBase[] MobileChannel(AddressSpace space, params string[] serials)
        {
            // The channel object is created under a new Communication root. Its Statistics child
            // matches the type that DeviceScanner is later given.
            var channel = space.AddObject(space.AddObject(null, (int)ObjectConsts.Communication), 500019);
            space.AddObject(channel, (int)ObjectConsts.Statistics);
            // Parent for the meters' devices. Each agent is linked to its own device as
            // OwnedByAgent, and the tests later reach that device through DeviceForAgent.
            var external = space.AddObject(null, 502000);
            return serials.Select((serial, i) =>
            {
                var agent = space.AddObject(channel, 900020);
                // Worked numbers: the first serial gets number 2 and the second gets 3.
                agent.SetNumber(i + 2);
                agent.Name = "СПОДЭС " + serial;
                agent.Set(PropertyType.SerialNumber, serial);
                space.AddLink(agent, space.AddObject(external, 900016), Relation.OwnedByAgent);
                return agent;
            }).ToArray();
        }

        private static void Until(Func<bool> condition, int seconds = 10)
        {
            // Polls every 20 ms until the condition holds or the limit passes. The final Assert
            // checks the condition once more, so a timeout fails the test instead of letting later
            // asserts run on partial results.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(seconds))
                System.Threading.Thread.Sleep(20);
            Assert.True(condition());
        }

        private long Count(string sql)
        {
            // Targets this test's own database by name on the shared server.
            var connection = new NpgsqlConnectionStringBuilder(PostgresDatabase.ServerConnectionString) { Database = _db.Name }.ToString();
            using (var db = new NpgsqlConnection(connection))
            {
                db.Open();
                // count() yields bigint in PostgreSQL, which Npgsql returns as long; that is why
                // the result is cast.
                using (var command = new NpgsqlCommand(sql, db))
                    return (long)command.ExecuteScalar();
            }
        }

        [Fact]
        public void AScanTurnsTheNetMapIntoNewDevices()
        {
            var space = Space(null);
            space.SetLogic(new TalriVex.TalriVex(), new TalriVex.DefaultCommonPolicy());
            var agent = MobileChannel(space, "1001").Single();
            var channel = agent.GetLogicalChannel();
            // Starts sandbox servers for the Communication root so the channel has a connection to
            // hand to the scanner.
            _connections = new SandboxConnections(space, ObjectConsts.Communication, Guid.NewGuid().ToString(), "logs", 1);
            _connections.Run();
            var manager = new Mock<ICommandManager>();
            IObjectCommand scan = null;
            // Captures the command that the scanner pushes instead of running it, and
            // Returns(true) reports it as accepted.
            manager.Setup(m => m.PushCommand(It.IsAny<IObjectCommand>())).Callback((IObjectCommand c) => scan = c).Returns(true);
            var connection = _connections.GetConnectionByChannelId(channel.Id);
            var detected = new ConcurrentQueue<IObjectBase>();
            var scanner = new DeviceScanner(channel, ObjectConsts.Statistics, connection, manager.Object, space, 5000);
            scanner.NewDevicesDetected += (s, e) => { foreach (var d in e.Devices) detected.Enqueue(d); };
            // The scanner pushes its scan on its own after construction; the test only waits for
            // it.
            Until(() => scan != null);

            // Answers the scan by hand. The net map lists serial 1001, which the channel already
            // has, and 2002, which is new, so exactly one device should be reported.
            scan.ResultData.Set(PropertyType.Scan, "<NetMap><ZigBee><Device Type=\"900016\" Id=\"1\" ParentId=\"0\" SerNo=\"1001\" NetAddr=\"5\" CommQuality=\"2\" />" +
                "<Device Type=\"900016\" Id=\"2\" ParentId=\"0\" SerNo=\"2002\" NetAddr=\"6\" CommQuality=\"1\" /></ZigBee></NetMap>");
            ((IObjectCommandInternals)scan).SetResult(CommandResult.Successed);
            // Raising CommandCompleted on the mock plays the manager finishing the command, which
            // is the signal the scanner acts on.
            manager.Raise(m => m.CommandCompleted += null, new CommandCompletedEventArgs(scan));

            Until(() => detected.Count == 1);
            var added = detected.Single();
            // The added agent has the agent definition, the serial and NetAddr of the 2002 entry
            // (6, read as uint), and is flagged as new.
            Assert.Equal(new object[] { 900020, "2002", 6u, true }, new object[] { added.Definition.ID, added.Get(PropertyType.SerialNumber, ""),
                added.Get(PropertyType.NetworkAddress, 0u), added.Get(PropertyType.IsNew, false) });
            // Two agents remain: the one MobileChannel made for 1001 and the added one. The 1001
            // entry is therefore not duplicated.
            Assert.Equal(2, channel.Children().Count(c => c.IsAgent()));
            var device = added.DeviceForAgent();
            Assert.NotNull(device);
            // The new device has the device definition and sits under a 502000 object whose parent
            // has the Communication definition.
            Assert.Equal(new object[] { 900016, 502000, (int)ObjectConsts.Communication },
                new object[] { device.Definition.ID, device.Parent().Definition.ID, device.Parent().Parent().Definition.ID });
            scanner.Dispose();
        }

        [Fact]
        public void TheHolesKillerReQueriesExactlyTheGap()
        {
            var space = Space(null);
            var agent = MobileChannel(space, "1001").Single();
            var device = agent.DeviceForAgent();
            var meterings = new DbMeteringsStorage(_db.Dal);
            var halfHour = new ChannelDescription(Measures.Type.CommonEnergyPlus, IntervalType.HalfHourV1, ValueInterpretation.Cumulative);
            // t0 is today's midnight minus 12 hours, that is noon of the previous day, so every
            // slot lies in the past.
            var t0 = DateTime.Now.Date.AddHours(-12);
            // Half-hour slots 0, 1, 4 and 5 are stored and slots 2 and 3 are left empty, which
            // gives a gap from t0+60 min to t0+120 min.
            meterings.PutMeterings(new[] { 0, 1, 4, 5 }.Select(slot => new Metering
                { IdObject = device.Id, Channel = halfHour, Value = slot, TimeBegin = t0.AddMinutes(30 * slot), TimeEnd = t0.AddMinutes(30 * slot + 30) }).ToList());
            var pushed = new ConcurrentQueue<IObjectCommand>();
            var manager = new Mock<ICommandManager>();
            manager.Setup(m => m.PushCommand(It.IsAny<IObjectCommand>())).Callback((IObjectCommand c) => pushed.Enqueue(c)).Returns(true);

            var plugin = new HolesKillerPlugin(meterings, space, space, manager.Object);
            plugin.StartAsync().Wait();
            // The plugin is stopped before the check, and Single then demands that exactly one
            // command was pushed while it ran.
            Until(() => pushed.Count > 0);
            plugin.StopAsync().Wait();

            var command = pushed.Single();
            // The gap goes out as one QueryByInterval addressed to the agent, not the device.
            // OptionalData holds the start (t0+60 min), AdditionalData the end (t0+120 min), and
            // ResultCode carries the HalfHour interval type.
            Assert.Equal(new object[] { agent, CommandType.QueryByInterval, t0.AddMinutes(60), t0.AddMinutes(120), (int)QueryByIntervalType.HalfHour },
                new object[] { command.Object, command.Type, command.CommandData.Get(PropertyType.OptionalData, DateTime.MinValue),
                    command.CommandData.Get(PropertyType.AdditionalData, DateTime.MinValue), command.CommandData.Get(PropertyType.ResultCode, -1) });
        }

        [Fact]
        public void TheServiceScansPlansAndDownloadsBothMetersThenStopsThroughItsStates()
        {
            // The space is written to the test database, and the service only gets that database's
            // connection string, so it has to read the channel and agents from there.
            var devices = MobileChannel(Space(_db.Storage), "1001", "1002").Select(a => a.DeviceForAgent().Id).ToArray();
            var service = MinerService.Start(new NpgsqlConnectionStringBuilder(PostgresDatabase.ServerConnectionString) { Database = _db.Name }.ToString());
            var states = new ConcurrentQueue<State>();
            // Subscribed after Start, so the queue holds only the changes made during Stop;
            // Working is checked directly instead.
            service.Miner.StateChanged += (s, e) => states.Enqueue(e.State);
            Assert.Equal(State.Working, service.Miner.State);

            // The mobile poll runs its whole plan over the sandboxed meters, and the limit is
            // raised to 60 s for this.
            Until(() => service.Miner.MobilePoll.MiningState == Grid.DataMiner.Mobile.MiningState.Completed, 60);
            var plan = service.Miner.MobilePoll.ObjectsState(service.Miner.MobilePoll.QueryPlan).ToList();
            Assert.Equal(new[] { "1001", "1002" }, plan.Select(task => task.TaskObject.Get(PropertyType.SerialNumber, "")).OrderBy(s => s).ToArray());
            // Every state recorded for each task must be Completed.
            Assert.All(plan, task => Assert.Equal(new[] { TaskState.Completed }, task.StatesArray.Distinct().ToArray()));
            var stored = string.Join(",", devices);
            // Both devices must end up with meterings of object type 1200900 and with protocol
            // rows.
            Assert.Equal(2, Count("select count(distinct IDOBJECT) from METERINGS where IDTYPE_OBJECT = 1200900 and IDOBJECT in (" + stored + ")"));
            Assert.Equal(2, Count("select count(distinct IDOBJECT) from PROTOCOL where IDOBJECT in (" + stored + ")"));

            service.Stop();
            // The queue must hold exactly Stopping then Stopped, in that order.
            Assert.Equal(new[] { State.Stopping, State.Stopped }, states.ToArray());
        }

        [Fact]
        public void AFailedStartIsUndoneAndTheNextStartScansEachChannelOnce()
        {
            var space = Space(null);
            MobileChannel(space, "1001");
            var failed = new System.Threading.Tasks.TaskCompletionSource<bool>();
            failed.SetException(new InvalidOperationException("plugin"));
            var plugin = new Mock<IPlugin>();
            // The first StartAsync returns an already faulted task and the second a completed one.
            plugin.SetupSequence(p => p.StartAsync()).Returns(failed.Task).Returns(System.Threading.Tasks.Task.FromResult(true));
            plugin.Setup(p => p.StopAsync()).Returns(System.Threading.Tasks.Task.FromResult(true));
            var miner = new Miner(space, new Mock<IMeteringsStorage>().Object, new Mock<Grid.Events.IEventStorage>().Object);
            miner.AddPlugin(plugin.Object);

            miner.Start();
            // A start whose plugin fails ends in Stopped with no device scanners left, so the
            // partial start is undone.
            Assert.Equal(State.Stopped, miner.State);
            Assert.Empty(miner.DeviceScanners);
            miner.Start();
            Assert.Equal(State.Started, miner.State);
            // The retry reaches Started with a single scanner for the single channel; scanners
            // left over from the failed start would show up as extras.
            Assert.Single(miner.DeviceScanners);
            miner.Stop();
        }

        [Fact]
        public void TheAutoTimeSetterCorrectsAMeterPastTheThresholdAndLeavesOneUnderIt()
        {
            var space = Space(null);
            var agents = MobileChannel(space, "1001", "1002");
            var pluginsPath = Guid.NewGuid().ToString();
            var servers = new ConcurrentQueue<OPCSandBoxServer>();
            // Started is static and fires for any server, so matching on the fresh plugins path
            // keeps only this test's server.
            EventHandler started = (s, e) => { if (((OPCSandBoxServer)s).PluginsPath == pluginsPath) servers.Enqueue((OPCSandBoxServer)s); };
            OPCSandBoxServer.Started += started;
            _connections = new SandboxConnections(space, ObjectConsts.Communication, pluginsPath, "logs", 1);
            _connections.Run();
            // Unsubscribed once Run returns, so servers started afterwards do not land in the
            // queue.
            OPCSandBoxServer.Started -= started;
            // servers.Single() requires exactly one matching server. Each meter is the server
            // object whose SMHandle equals its agent's OPC id and whose subtype is the agent
            // definition.
            var meters = agents.Select(a => servers.Single().Objects.Single(o => o.SMHandle == (uint)a.OpcObject.ID && o.SubType == 900020)).ToArray();
            // The first meter gets the larger clock difference and the second the smaller one.
            // Only the first is expected to pass the plugin's threshold.
            MinerDevices.ClockDifference(meters[0], -10000);
            MinerDevices.ClockDifference(meters[1], -1000);
            var storage = new Mock<IMeteringsStorage>();
            var plugin = new AutomaticTimeSetterPlugin(storage.Object, space, space, _connections);
            plugin.StartAsync().Wait();

            // Raises MeteringsAdded with one metering per device on the PowerSM230PlusMSL channel,
            // each valued at that meter's current clock difference; this event is what the plugin
            // reacts to.
            storage.Raise(s => s.MeteringsAdded += null, new MeteringsAddedArgs(agents.Select((a, i) => new Metering
            {
                IdObject = a.DeviceForAgent().Id, Channel = new ChannelDescription(Measures.Type.PowerSM230PlusMSL), Value = MinerDevices.ClockDifference(meters[i]),
                TimeBegin = DateTime.Now, TimeEnd = DateTime.Now
            }).ToList()));
            // The correction reaches the first meter through the sandbox and brings its difference
            // to 0, while the second keeps its -1000.
            Until(() => MinerDevices.ClockDifference(meters[0]) == 0);
            Assert.Equal(-1000, MinerDevices.ClockDifference(meters[1]));
            plugin.StopAsync().Wait();
        }
    }
}
