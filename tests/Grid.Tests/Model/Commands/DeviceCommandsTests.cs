/*
 * Runs each kind of device command end to end. The constructor builds an in-memory address space
 * with one channel and one agent, wraps it with a plug-ins space in OpcSyncWrapper and starts a
 * SandboxConnectionEx over both. Write and Read push a single property through a set or get
 * command, and Succeed waits for completion and an empty error list. Results are checked by
 * reading back through the same commands or through the simulated meter held by the started
 * server. Dispose unsubscribes, disposes the connection and wrapper, and removes the temp folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CompressionUtils;
using GalaSoft.MvvmLight.Messaging;
using Grid.DataMiner;
using Grid.Tests.Sandbox;
using OPCSandboxLib;
using Sandbox;
using VELRENIA.Model;
using VELRENIA.Model.AddressSpaceExtentions;
using VELRENIA.Model.Commands;
using VELRENIA.Model.DLMS;
using VELRENIA.Model.DLMS.Codes;
using VELRENIA.Model.Messages;
using VELRENIA.Utils;
using Xunit;

namespace Grid.Tests.Model.Commands
{
    /// <summary>
    /// Device commands through the graph ApplicationContext builds (the shipped dictionary, the
    /// address space with TalriVex and VelreniaLogicPolicy, 009's factories, OpcSyncWrapper over a
    /// plug-ins space and SandboxConnectionEx against the stand-in server) to the simulated meter
    /// of an МИР С-04 on an RS-232 channel.
    /// </summary>
    public class DeviceCommandsTests : IDisposable
    {
        /// <summary>
        /// This is a per-test temp folder used as the docs, plug-ins and log root; xUnit builds a
        /// new instance for each test, so no two tests share this folder or connection.
        /// </summary>
        private readonly string _docs = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly AddressSpace _space;
        private readonly OpcSyncWrapper _sync;
        private readonly SandboxConnectionEx _connection;
        private readonly IObjectBase _agent, _device, _relay, _calendar;
        /// <summary>
        /// Set from the static Started event; it stays null until a server for this folder starts.
        /// </summary>
        private OPCSandBoxServer _server;

        public DeviceCommandsTests()
        {
            Environment.SetEnvironmentVariable("TALSATORDocs", _docs + Path.DirectorySeparatorChar);
            var dictionary = new Dictionary();
            dictionary.Load();
            _space = new AddressSpaceInMemory(dictionary, new ObjectFactory(dictionary), new VelreniaPropertyFactory());
            _space.SetLogic(new TalriVex.TalriVex(), new VelreniaLogicPolicy());
            _space.PrepareVELRENIA();
            IObjectBase channel = _space.AddObject(_space.VELRENIARoot().ServerObject(), dictionary.GetObjectByID(500019));
            _agent = _space.AddObject(channel, dictionary.GetObjectByID(500006));
            _device = _agent.GetDevice();
            // The relay and calendar objects are taken as the owners of properties found by their
            // DLMS codes, so commands can be aimed at them.
            _relay = Property(RelayABC.OutputState).Owner;
            _calendar = Property(VELRENIA.Model.DLMS.Codes.ActivityCalendar.CalendarNameActive).Owner;
            var plugins = new OPCBase.PluginsAddressSpaceStub();
            plugins.Load(dictionary.PluginsDictionary);
            _sync = new OpcSyncWrapper(_space, plugins, ObjectConsts.AgentValnevia9000);
            // Subscribed before the connection runs, so a Started event raised while it starts is
            // seen.
            OPCSandBoxServer.Started += OnStarted;
            _connection = new SandboxConnectionEx(_sync.AddressSpace, _sync.PluginsAddressSpace, _docs, Path.Combine(_docs, "logs"));
            _connection.Run();
        }

        public void Dispose()
        {
            // Unsubscribe first: the event is static, and its delegate would otherwise keep this
            // instance reachable and receiving other tests' servers.
            OPCSandBoxServer.Started -= OnStarted;
            _connection.Dispose();
            _sync.Dispose();
            if (Directory.Exists(_docs))
                Directory.Delete(_docs, true);
        }

        private void OnStarted(object sender, EventArgs e)
        {
            // The event is static and fires for every server; only the one whose plug-ins path is
            // this test's folder is kept.
            if (((OPCSandBoxServer)sender).PluginsPath == _docs)
                _server = (OPCSandBoxServer)sender;
        }

        /// <summary>The meter behind the agent.</summary>
        private SimulatedMeter Meter
        {
            // Finds the server object whose handle equals the agent's OPC object ID. Single throws
            // if none or several match, and _server is null until Started has fired.
            get { return SimulatedMeter.Of(_server.Objects.Single(o => o.SMHandle == (uint)_agent.OpcObject.ID)); }
        }

        private IPropertyBase Property(string dlmsCode)
        {
            return _device.PropertyWithDLMSCode(dlmsCode);
        }

        private static T Run<T>(T command) where T : DeviceCommand
        {
            command.Run();
            // A command that has not signalled within ten seconds fails the test with this message
            // instead of hanging it.
            Assert.True(command.CompletedSignal.WaitOne(TimeSpan.FromSeconds(10)), "the command did not complete");
            return command;
        }

        /// <summary>Runs the command to its end and checks that the meter reported no error.</summary>
        private static void Succeed(DeviceCommand command)
        {
            // The command is disposed even when the assertion throws.
            using (command)
                Assert.Empty(Run(command).Errors);
        }

        private void Write(string dlmsCode, object value)
        {
            IPropertyBase property = Property(dlmsCode);
            // The value is set locally first; the set command then carries this property to the
            // meter under the property's owner.
            property.Value = value;
            Succeed(new DeviceSetCommand(_connection, _agent, property.Owner, new[] { property }));
        }

        private object Read(string dlmsCode)
        {
            IPropertyBase property = Property(dlmsCode);
            // Cleared first, so a value found afterwards can only have come from the meter's
            // answer.
            property.Value = null;
            Succeed(new DeviceGetCommand(_connection, _agent, property.Owner, new[] { property }));
            return property.Value;
        }

        private DateTime ReadClock()
        {
            Read(Clock.Data);
            return Property(Clock.Data).GetModel<OctetDateTime>().AsDateTime;
        }

        [Fact]
        public void ReadGivesTheMetersValuesAndMarksAnUndefinedAttributeBad()
        {
            IPropertyBase clock = Property(Clock.Data), energy = Property(Energy.PE);
            using (var read = Run(new DeviceGetCommand(_connection, _agent, _device, new[] { clock, energy })))
                // Object-undefined is left out of the errors of a read of several items.
                Assert.Empty(read.Errors);
            // One minute either way allows for the time the read takes against the local clock.
            Assert.InRange(clock.GetModel<OctetDateTime>().AsDateTime, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.Equal(Quality.Good, clock.Quality);
            // The undefined attribute is marked Bad instead of being reported as an error.
            Assert.Equal(Quality.Bad, energy.Quality);

            // Read alone, the same attribute's failure appears as the single error text.
            using (var read = Run(new DeviceGetCommand(_connection, _agent, _device, new[] { energy })))
                Assert.Contains("Код ошибки = 4", read.Errors.Single());
        }

        [Fact]
        public void WrittenValuesAreReadBack()
        {
            Write(DeviceSettings.SerialNumber, "0104");
            Assert.Equal("0104", Read(DeviceSettings.SerialNumber));
        }

        [Fact]
        public void ReadWithAnImportFileTakesTheValuesTheFileHolds()
        {
            Write(DeviceSettings.SerialNumber, "0104");
            Read(DeviceSettings.SerialNumber);
            // The earlier answer, as the agent received it, is the file to import.
            var file = Path.Combine(_docs, "config.xml");
            // Skip(4) drops a four-byte prefix before the rest of the command result is inflated
            // into XML.
            File.WriteAllBytes(file, _agent.Get<byte[]>(PropertyType.CommandResult, null).Skip(4).ToArray().Inflate());
            // The meter now holds 0200, so getting 0104 below proves that the value was taken from
            // the file.
            Write(DeviceSettings.SerialNumber, "0200");

            IPropertyBase serial = Property(DeviceSettings.SerialNumber);
            Succeed(new DeviceGetCommand(_connection, _agent, _device, new[] { serial }, file));
            Assert.Equal("0104", serial.Value);
        }

        [Fact]
        public void SelectiveReadKeepsTheProfileRowsOfTheInterval()
        {
            IPropertyBase profile = Property(ProfileMeteringsTables.Profile1);
            // The window 00:00 to 02:00 with rows every 30 minutes gives five rows with both ends
            // included, so row 3 is 01:30.
            Succeed(new DeviceSelectiveGetCommand(_connection, _agent, _device, new[] { profile },
                new DateTime(2024, 3, 7, 0, 0, 0), new DateTime(2024, 3, 7, 2, 0, 0)));

            IEnumerable<string> errors;
            // The selective read leaves its result as serialized tables in the device's Data
            // property, one table for the one profile.
            Table table = CommandSerializer.ReadTables(_device.Get<byte[]>(PropertyType.Data, null), out errors).Single();
            Assert.Empty(errors);
            Assert.Equal(new[] { "1.0.99.1.0.255" }, new[] { table.TableDefinition.LogicalName.ToString() });
            // Column 1 holds the stored values and column 0 the timestamps, which are parsed with
            // the invariant culture.
            Assert.Equal(new[] { "50", "50", "55", "55", "60" }, table.Rows.Select(r => r[1]));
            Assert.Equal(new DateTime(2024, 3, 7, 1, 30, 0), DateTime.Parse(table.Rows[3][0], CultureInfo.InvariantCulture));
        }

        [Fact]
        public void ClearingAProfileDropsItsRows()
        {
            IPropertyBase profile = Property(ProfileMeteringsTables.Profile1);
            Func<int> rows = () =>
            {
                Succeed(new DeviceSelectiveGetCommand(_connection, _agent, _device, new[] { profile }, DateTime.Now.AddDays(-1)));
                IEnumerable<string> errors;
                return CommandSerializer.ReadTables(_device.Get<byte[]>(PropertyType.Data, null), out errors).Single().Rows.Count;
            };
            // Half-hour rows over the last day give 48, or 47 depending on where now falls against
            // a half-hour boundary.
            Assert.InRange(rows(), 47, 48);
            Succeed(new DeviceClearProfileCommand(_connection, _agent, _device, new[] { profile }));
            // After the clear, the same day-long read finds no rows.
            Assert.Equal(0, rows());
        }

        [Fact]
        public void CorrectTimeShiftsTheMetersClockByTheCorrection()
        {
            DateTime before = ReadClock();
            Succeed(new DeviceCorrectTimeCommand(_connection, _agent, 3600));
            // The correction is one hour; the upper bound allows ten seconds for the two reads and
            // the command between them.
            Assert.InRange((ReadClock() - before).TotalSeconds, 3600, 3610);
        }

        [Fact]
        public void TheRelayIsDisconnectedAndReconnectedOnlyWhenTheCheckPasses()
        {
            // Each call reads the output state afresh from the meter.
            Func<bool> connected = () => (bool)Read(RelayABC.OutputState);
            Succeed(new DeviceDisconnectCommand(_connection, _agent, new[] { _relay }));
            Assert.False(connected());

            // A smart reconnect whose check fails sends nothing; appended to a built sequence, as
            // WritePropertiesAndRelayModel does, it still ends the sequence.
            var sequence = new DeviceCommandSequence(_connection, _agent,
                new[] { new DeviceGetCommand(_connection, _agent, _device, new[] { Property(Clock.Data) }) });
            ((ICollection<DeviceCommand>)sequence.Commands).Add(new SmartDeviceReconnectCommand(_connection, _agent, new[] { _relay }, () => false));
            // The cast above appended the failing reconnect after construction; the sequence still
            // completes with no errors, yet the relay stays disconnected.
            Succeed(sequence);
            Assert.False(connected());

            Succeed(new SmartDeviceReconnectCommand(_connection, _agent, new[] { _relay }, () => true));
            Assert.True(connected());
        }

        [Fact]
        public void ActivatingThePassiveTariffMakesItActive()
        {
            Write(VELRENIA.Model.DLMS.Codes.ActivityCalendar.CalendarNamePassive, "Зима");
            // Activation must carry the passive name over, so reading the active name gives the
            // value just written.
            Succeed(new ActivatePassiveTariffCommand(_connection, _agent, _calendar));
            Assert.Equal("Зима", Read(VELRENIA.Model.DLMS.Codes.ActivityCalendar.CalendarNameActive));
        }

        [Fact]
        public void ResetEnergyIndicationZeroesTheEnergy()
        {
            Write(Energy.PE, 12345.5);
            Succeed(new ResetEnergyIndicationCommand(_connection, _agent));
            // 0d and not 0: Read returns object, and a boxed int would not equal the boxed double.
            Assert.Equal(0d, Read(Energy.PE));
        }

        [Fact]
        public void RestartReachesTheMeter()
        {
            Succeed(new RestartDeviceCommand(_connection, _agent));
            // The count is exactly 1 because each test builds and runs its own connection.
            Assert.Equal(1, Meter.Restarts);
        }

        [Fact]
        public void AYearlyScheduleDeletesTheEntriesBetweenItsOwn()
        {
            Func<int, ScheduleTableEntry> entry = number => new ScheduleTableEntry { Number = (ushort)number, Enable = true };
            Succeed(new WriteScheduleCommand(_connection, _agent, new[] { entry(1), entry(3), entry(5) }));
            // The second write passes true, so entry 3, which lies between the new entries 1 and
            // 5, is removed and only those two are left.
            Succeed(new WriteScheduleCommand(_connection, _agent, new[] { entry(1), entry(5) }, true));

            // The schedule entries come back as raw bytes that ScheduleTable parses.
            var table = new ScheduleTable((byte[])Read(LightMgrSchedule.Entries));
            Assert.Equal(new ushort[] { 1, 5 }, table.Items.Select(e => e.Number));
        }

        [Fact]
        public void TransferImageHandsTheBytesToTheModule()
        {
            var file = Path.Combine(_docs, "firmware.bin");
            File.WriteAllBytes(file, new byte[] { 0x0A, 0x1B, 0xFF });
            Succeed(new DeviceTransferImageCommand(_connection, _agent, file, Module.ZigBee));
            // The meter records images by module, so the three bytes must arrive unchanged under
            // ZigBee.
            Assert.Equal(new byte[] { 0x0A, 0x1B, 0xFF }, Meter.Images[Module.ZigBee]);
        }

        [Fact]
        public void APeriodicSequenceRepeatsUntilCancelled()
        {
            var messenger = new Messenger();
            var after = 0;
            // Only After messages are counted, one for each completed step.
            messenger.Register<ReadConfigMessage>(this, m => { if (m == ReadConfigMessage.After) after++; });
            IPropertyBase clock = Property(Clock.Data);
            using (var sequence = new PeriodDeviceCommandSequence(_connection, _agent,
                new[] { new DeviceGetCommand(_connection, _agent, _device, new[] { clock }) }, 50, _device, new[] { clock }, messenger))
            {
                sequence.Run();
                // Each read and each pause is a step.
                HostTests.Until(() => after >= 4);
                // After four steps the sequence is still running; only Cancel ends it, and
                // completion must then follow within ten seconds.
                Assert.False(sequence.IsCompleted);
                sequence.Cancel();
                Assert.True(sequence.CompletedSignal.WaitOne(TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void ReadPreparatorsReadTheCodesOrTheWholeConfiguration()
        {
            Write(DeviceSettings.SerialNumber, "0104");
            Write("CID=15;LN=0.0.40.0.0.255;Att=1", "0.0.40.0.0.255");
            // Cleared locally, so the preparator's read has to restore it.
            Property(DeviceSettings.SerialNumber).Value = null;
            // The model built with explicit codes yields exactly one command for the single agent.
            Succeed(new ReadPropertiesModel(new[] { _agent }, new[] { DeviceSettings.SerialNumber }).GetCommands(_connection).Single());
            Assert.Equal("0104", Property(DeviceSettings.SerialNumber).Value);

            // Reading the configuration but what is good still reads the association of the agent's
            // interfaces, here good but stale.
            IPropertyBase association = Property("CID=15;LN=0.0.40.0.0.255;Att=1");
            // The meter still holds 0.0.40.0.0.255, so seeing that value again after the read
            // shows this good item was re-read.
            association.Set("0.0.40.1.0.255", DateTime.Now, Quality.Good);
            Succeed(new ReadPropertiesModel(new[] { _agent }, ReadAllPropertiesMode.Config | ReadAllPropertiesMode.SkipGood)
                .GetCommands(_connection).Single());
            // The relay state arriving shows that the configuration was read.
            Assert.Equal(true, Property(RelayABC.OutputState).Value);
            Assert.Equal("0.0.40.0.0.255", association.Value);
        }

        [Fact]
        public void WritePreparatorsWriteTheCodesAndEmptyTheRelaySchedule()
        {
            Property(DeviceSettings.SerialNumber).Value = "0104";
            Succeed(new WritePropertiesModel(new[] { _agent }, new[] { DeviceSettings.SerialNumber }).GetCommands(_connection).Single());
            Assert.Equal("0104", Read(DeviceSettings.SerialNumber));

            // With the relay for a power-supply network (РРЭ) the schedule is emptied after the writes.
            Succeed(new WriteScheduleCommand(_connection, _agent, new[] { new ScheduleTableEntry { Number = 2 } }));
            // Entry 2 is now in the schedule; with this control mode the combined model must clear
            // it.
            Property(RelayManagement.ControlMode).Value = (int)VELRENIA.Model.RelayConfig.RelayConfigTypes.ForRRE;
            Property(DeviceSettings.SerialNumber).Value = "0105";
            Succeed(new WritePropertiesAndRelayModel(new[] { _agent }, new[] { DeviceSettings.SerialNumber }).GetCommands(_connection).Single());
            Assert.Equal("0105", Read(DeviceSettings.SerialNumber));
            // One command did both jobs: it wrote the serial number and emptied the schedule.
            Assert.Empty(new ScheduleTable((byte[])Read(LightMgrSchedule.Entries)).Items);
        }
    }
}
