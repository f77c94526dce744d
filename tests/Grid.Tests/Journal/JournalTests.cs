/*
 * Exercises the journal end to end and in parts. Records written with JournalWriter travel through
 * a local JournalService to a reader and to MainViewModel; view-model intervals move and bound
 * dates; records map codes to text, level and colours; connections are added, refused when
 * duplicated, saved and reloaded; values are encoded with their type; and the config reaches the
 * database context and NLog. Each test gets a fresh temp folder holding Connections.xml, and
 * Dispose disconnects and clears ConnectionsConfig's static events so no view model of an earlier
 * test reacts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Valnevia.Journal;
using Valnevia.Journal.Model;
using Valnevia.Journal.Model.Properties;
using Valnevia.Journal.StandIn;
using Valnevia.Journal.Viewer.Model;
using Valnevia.Journal.Viewer.Model.Configuration.ConnectionsConfiguration;
using Valnevia.Journal.Viewer.ViewModel;
using Xunit;

// The journal writer is one per process: tests whose code writes records (the sandbox ones) must not run
// beside the test that reads them back.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Grid.Tests.Journal
{
    /// <summary>
    /// Empty marker class that names the "Journal" collection JournalTests belongs to.
    /// </summary>
    [CollectionDefinition("Journal")]
    public class JournalCollection
    {
    }

    [Collection("Journal")]
    public class JournalTests : IDisposable
    {
        private readonly string _temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// Registered once, in the static constructor; the handler answers only for
        /// PresentationFramework and returns null for every other name, so normal resolution
        /// failure stands.
        /// </summary>
        static JournalTests()
        {
            // Mono has no WPF: MainViewModel's BindingOperations call then comes from the stand-in.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) => e.Name.StartsWith("PresentationFramework,")
                ? Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standin", "PresentationFramework.dll"))
                : null;
        }

        public JournalTests()
        {
            // ConfigPath is set before LoadConnectionsConfig so the load reads the test's empty
            // folder; the tests below show such a load leaves one connection, "localhost".
            Directory.CreateDirectory(_temp);
            ConnectionsConfig.ConfigPath = Path.Combine(_temp, "Connections.xml");
            ConnectionsConfig.LoadConnectionsConfig();
        }

        public void Dispose()
        {
            ConnectionsConfig.Disconnect();
            // View models of earlier tests must not answer this test's connection events.
            foreach (var name in new[] { "CurrentConnectionChanged", "ConnectionAdded", "ConnectionDeleted" })
                typeof(ConnectionsConfig).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Directory.Delete(_temp, true);
        }

        /// <summary>
        /// Polls up to 400 times at 50 ms, about 20 seconds, then asserts once more, so a timeout
        /// fails the test.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 400 && !condition(); i++)
                System.Threading.Thread.Sleep(50);
            Assert.True(condition());
        }

        [Fact]
        public void PutRecordsReachTheViewerThroughTheService()
        {
            // Port 0 is passed in, and the port actually used is read back from service.Port for
            // the writer, the probe and the connection.
            using (var service = new JournalService(0))
            using (var probe = new JournalRecordsReader("127.0.0.1", service.Port))
            {
                JournalWriter.Host = "127.0.0.1";
                JournalWriter.Port = service.Port;
                JournalWriter.Init("Test product");
                // Records that other tests' code left queued in the writer go out first, in order.
                bool arrived = false;
                // The flag is OR-ed, so a later load without the record cannot clear it.
                probe.RecordsLoaded += (s, e) => arrived |= e.LastRecords.Any(r => Equals(r.Value, "first"));
                JournalWriter.Put("Module", Code.DeviceError, "Meter 1", "first");
                // Each poll asks again for records from yesterday to two days ahead, so a record
                // stamped today is inside the range.
                WaitFor(() => { probe.LoadRecordsAsync(DateTime.Today.AddDays(-1), DateTime.Today.AddDays(2)); return arrived; });

                ConnectionsConfig.AddConnection("test", "127.0.0.1", service.Port);
                ConnectionsConfig.SetCurrentConnection(ConnectionsConfig.ConnectionsParams.Last());
                // NeedConnect is set before MainViewModel is made; the wait below expects the new
                // view model to connect and load from this service.
                ConnectionsConfig.CurrentConnection.NeedConnect = true;
                var vm = new MainViewModel();
                WaitFor(() => vm.Records.Any(r => Equals(r.Value, "first")) && vm.ConnectionStatus == "Подключено");
                int count = vm.Records.Count;
                // The last loaded record is the one just written, with its Code shown as text.
                var loaded = vm.Records[count - 1];
                Assert.Equal(new object[] { "Test product", "Module", "Meter 1", "first", "Неисправность устройства" },
                    new object[] { loaded.Product, loaded.Module, loaded.Parameter, loaded.Value, loaded.Code });
                Assert.Equal(count, vm.CountAllRecords);
                Assert.Equal(count, vm.CountCurrentRecords);

                JournalWriter.Put("Module", Code.System, "Meter 2", 42);
                // A record put after loading arrives as an update, and both counters follow it;
                // the int 42 is shown as text.
                WaitFor(() => vm.Records.Count == count + 1);
                Assert.Equal("42", vm.Records[count].Value);
                Assert.True(vm.Records[count].IsAddedFromUpdate);
                Assert.Equal(count + 1, vm.CountAllRecords);
                Assert.Equal(count + 1, vm.CountCurrentRecords);
                // Disconnected while the service still runs, so the reader's own loss of it does not race this.
                ConnectionsConfig.Disconnect();
            }
        }

        [Theory]
        [InlineData(0, "2026-12-16 15:30", "2026-12-16", "2026-12-17")]
        [InlineData(1, "2026-12-16 15:30", "2026-12-14", "2026-12-21")]
        [InlineData(1, "2026-12-20 23:59", "2026-12-14", "2026-12-21")]
        [InlineData(1, "2026-12-14 00:00", "2026-12-14", "2026-12-21")]
        [InlineData(2, "2026-12-31 12:00", "2026-12-01", "2027-01-01")]
        public void IntervalBoundsContainTheDate(int index, string now, string from, string to)
        {
            // CreateIntervals gives day, week and month at indexes 0 to 2. Bounds run from
            // midnight of the interval's first day to midnight after its last. A week runs Monday
            // to the next Monday, so even the Sunday 23:59 case maps to the 14th and 21st, and the
            // December month ends on the first day of the next year.
            var interval = QueryInterval.CreateIntervals()[index];
            Assert.Equal(DateTime.Parse(from), interval.FromDateTime(DateTime.Parse(now)));
            Assert.Equal(DateTime.Parse(to), interval.ToDateTime(DateTime.Parse(now)));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void IntervalMovesForwardAndBack(int index)
        {
            var vm = new MainViewModel { SelectedIntervalIndex = index };
            var interval = vm.Intervals[index];
            // One step is a day, seven days or a month, counted from the interval's From. Next
            // moves From one step and To two, since To is one step past From; two Prevs then leave
            // From one step back and To at the old From.
            Func<int, DateTime> shift = n => index == 0 ? interval.From.AddDays(n) : index == 1 ? interval.From.AddDays(7 * n) : interval.From.AddMonths(n);

            vm.NextIntervalCommand.Execute(null);
            Assert.Equal(shift(1), DateTime.Parse(vm.From));
            Assert.Equal(shift(2), DateTime.Parse(vm.To));
            vm.PrevIntervalCommand.Execute(null);
            vm.PrevIntervalCommand.Execute(null);
            Assert.Equal(shift(-1), DateTime.Parse(vm.From));
            Assert.Equal(interval.From, DateTime.Parse(vm.To));
            vm.SetCurrentIntervalCommand.Execute(null);
            Assert.Equal(interval.From, DateTime.Parse(vm.From));
        }

        [Theory]
        [InlineData(Code.DeviceError, "Неисправность устройства", "Ошибка", EventLevels.Error, "Orange", "Black")]
        [InlineData(Code.InvalidExecutionElement, "Неисправный элемент опроса", "Предупреждение", EventLevels.Warning, "Yellow", "Black")]
        [InlineData((Code)99, "99", "Информация", EventLevels.Information, "White", "Black")]
        public void RecordShowsCodeAndLevelFromEventLevelsData(Code code, string codeText, string level, EventLevels priority, string back, string fore)
        {
            // Unknown code 99 falls back to its number as text, the information level and a white
            // background.
            var record = new RecordViewModel(new JournalReadRecord(1, "p", "m", "h", "h", code, null, DateTimeOffset.Now, null, null, "v"), false);
            Assert.Equal(new object[] { codeText, level, priority, back, fore },
                new object[] { record.Code, record.EventLevel, record.Priority, record.BackgroundColor, record.ForegroundColor });
        }

        [Fact]
        public void DuplicateConnectionIsRefused()
        {
            int added = 0;
            EventHandler onAdded = (s, e) => added++;
            ConnectionsConfig.ConnectionAdded += onAdded;
            // One connection exists from loading. "two" repeats host and port and is refused;
            // "three" differs only in the host's letter case and is added, so two events fire and
            // three connections remain.
            ConnectionsConfig.AddConnection("one", "journal-host", 9100);
            ConnectionsConfig.AddConnection("two", "journal-host", 9100);
            ConnectionsConfig.AddConnection("three", "JOURNAL-HOST", 9100);
            ConnectionsConfig.ConnectionAdded -= onAdded;
            Assert.Equal(2, added);
            Assert.Equal(3, ConnectionsConfig.ConnectionsParams.Count);
        }

        [Fact]
        public void ConnectionsAreSavedAndLoaded()
        {
            ConnectionsConfig.AddConnection("saved", "journal-host", 9100);
            ConnectionsConfig.SetCurrentConnection(ConnectionsConfig.ConnectionsParams.Last());
            // Save then Load round-trips both the list and the current connection.
            ConnectionsConfig.SaveConnectionsConfig();
            ConnectionsConfig.LoadConnectionsConfig();
            Assert.Equal(new[] { "localhost", "saved" }, ConnectionsConfig.ConnectionsParams.Select(c => c.Name));
            Assert.Equal("journal-host:9100", ConnectionsConfig.CurrentConnection.Host + ":" + ConnectionsConfig.CurrentConnection.Port);
        }

        /// <summary>
        /// Each row gives a value, the type EncodeValue should report and the expected text.
        /// DateTime and DateTimeOffset use the round-trip form, bytes become Base64 ("AQID"), and
        /// decimal, with a null type, must throw.
        /// </summary>
        public static IEnumerable<object[]> Values => new[]
        {
            new object[] { true, TypeOfValue.Bool, "True" },
            new object[] { "text", TypeOfValue.String, "text" },
            new object[] { (sbyte)-5, TypeOfValue.SByte, "-5" },
            new object[] { (byte)5, TypeOfValue.Byte, "5" },
            new object[] { 'c', TypeOfValue.Char, "c" },
            new object[] { (short)-7, TypeOfValue.Short, "-7" },
            new object[] { (ushort)7, TypeOfValue.UShort, "7" },
            new object[] { -8, TypeOfValue.Int, "-8" },
            new object[] { 8u, TypeOfValue.UInt, "8" },
            new object[] { -9L, TypeOfValue.Long, "-9" },
            new object[] { 9UL, TypeOfValue.ULong, "9" },
            new object[] { 1.5f, TypeOfValue.Float, "1.5" },
            new object[] { 2.25, TypeOfValue.Double, "2.25" },
            new object[] { new DateTime(2026, 12, 14, 1, 2, 3, DateTimeKind.Utc), TypeOfValue.DateTime, "2026-12-14T01:02:03.0000000Z" },
            new object[] { new DateTimeOffset(2026, 12, 14, 1, 2, 3, TimeSpan.FromHours(3)), TypeOfValue.DateTimeOffset, "2026-12-14T01:02:03.0000000+03:00" },
            new object[] { new byte[] { 1, 2, 3 }, TypeOfValue.ByteArray, "AQID" },
            new object[] { 1.5m, null, "Тип System.Decimal не поддерживается" },
        };

        [Theory]
        [MemberData(nameof(Values))]
        public void EncodeValueKeepsTypeAndRefusesOthers(object value, TypeOfValue? type, string text)
        {
            var record = new Valnevia.Journal.Record { Value = value };
            if (type == null)
            {
                // The message must match exactly, so the unsupported type's name is part of it.
                Assert.Equal(text, Assert.Throws<InvalidOperationException>(() => { record.EncodeValue(out _); }).Message);
                return;
            }
            Assert.Equal(text, record.EncodeValue(out TypeOfValue encoded));
            Assert.Equal(type, encoded);
        }

        [Fact]
        public void ConfigIsSavedAndLoadedIntoSoul()
        {
            // ConfigFolder and NLog's GlobalThreshold are process-wide, so both are kept here and
            // restored in finally.
            string folder = Settings.Default.ConfigFolder;
            var threshold = NLog.LogManager.GlobalThreshold;
            Settings.Default.ConfigFolder = _temp;
            try
            {
                // In an empty folder, Load still reports success, with no connection string.
                var config = Config.Load(out bool loaded);
                Assert.True(loaded);
                Assert.Null(config.ConnectionString);
                config.ConnectionString = "Data Source=journal-host;Initial Catalog=Journal;Integrated Security=True";
                config.LogLevel = "Warn";
                config.Save();

                // After Save, a new context uses the saved connection string and NLog's threshold
                // follows LogLevel.
                using (var context = Soul.CreateContext())
                    Assert.Equal(config.ConnectionString, context.Database.Connection.ConnectionString);
                Assert.Equal(NLog.LogLevel.Warn, NLog.LogManager.GlobalThreshold);
            }
            finally
            {
                Settings.Default.ConfigFolder = folder;
                NLog.LogManager.GlobalThreshold = threshold;
            }
        }
    }
}
