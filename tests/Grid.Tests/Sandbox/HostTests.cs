/*
 * Runs Sandbox.Host against OPCSandBoxServer and checks four things: the host creates the sandbox
 * object for the single line, property values travel both ways, measures from the server reach
 * MeasuresRecieved, and both a diagnostic and a crash surface through SandboxRefused. The
 * constructor builds a dictionary with a system root and one line type carrying property 7, loads
 * it into the stub space and adds one line. Start picks this host's server out of the static
 * Started event. Because delivery is asynchronous, Until polls each expected effect.
 */
using System;
using System.Diagnostics;
using System.Linq;
using OPCSandboxLib;
using Sandbox;
using Xunit;

namespace Grid.Tests.Sandbox
{
    using OPCBase;

    /// <summary>
    /// Sandbox.Host against the stand-in sandbox server, on a plug-ins space of one line.
    /// </summary>
    public class HostTests
    {
        /// <summary>
        /// Property 7 is read-write, so both the space and the server can set it.
        /// </summary>
        private readonly PropertyDefinition _state = new PropertyDefinition(7, 7, "State", "", (PropertyType)0,
            typeof(int), PropertyValueType.I4, 0, default(PropertyValueCategory), null, null, null, AccessRight.ReadWrite);

        private readonly PluginsAddressSpaceStub _space = new PluginsAddressSpaceStub();
        private readonly IObject _line;
        private OPCSandBoxServer _server;

        public HostTests()
        {
            var line = new ObjectDefinition { ID = 2, Type = OPCBase.ObjectType.Line, UserID = 5, Name = "Line", MinNum = 1, MaxNum = 9 };
            line.Properties.Add(_state);
            var dictionary = new PluginsDictionary { Root = new ObjectDefinition { ID = 1, Type = OPCBase.ObjectType.otSystem, Name = "Server" } };
            dictionary.Objects.AddRange(new[] { dictionary.Root, line });
            dictionary.Properties.Add(_state);
            _space.Load(dictionary);
            // This line instance is the only object, and its ID becomes the server object's
            // SMHandle.
            _line = _space.AddObject(_space.Root, line, "Line_1", string.Empty, true, 1);
        }

        private Host Start()
        {
            // Started is static, so it reports servers from every host; the fresh path lets the
            // handler keep only the one started here.
            var pluginsPath = Guid.NewGuid().ToString();
            EventHandler started = (s, e) => { if (((OPCSandBoxServer)s).PluginsPath == pluginsPath) _server = (OPCSandBoxServer)s; };
            OPCSandBoxServer.Started += started;
            var host = new Host("test");
            try
            {
                host.Start(_space, pluginsPath, "logs");
                host.SubscribeAll();
            }
            finally
            {
                // Detaching in finally keeps the handler off the static event after Start returns,
                // even when Start throws.
                OPCSandBoxServer.Started -= started;
            }
            return host;
        }

        /// <summary>
        /// Polls every 20 ms for up to 10 seconds and then asserts the condition once more, so a
        /// timeout fails the test.
        /// </summary>
        internal static void Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(10))
                System.Threading.Thread.Sleep(20);
            Assert.True(condition());
        }

        [Fact]
        public void CreatesTheObjectsAndCarriesValuesAndMeasuresBothWays()
        {
            var host = Start();
            // Single requires exactly one created object for the one line in the space.
            var created = _server.Objects.Single();
            Assert.NotEqual(0u, created.SBHandle);
            Assert.Equal((uint)_line.ID, created.SMHandle);
            Assert.Contains(7u, created.Group);

            // A value set on the space side must reach the server object's Values under id 7.
            _line.PropertyByID(7).Value = 3;
            Until(() => Equals(created.Values[7], 3));

            // A change made on the server side must come back into the line's property.
            _server.ChangeProperty((uint)_line.ID, 7, 4);
            Until(() => Equals(_line.PropertyByID(7).Value, 4));

            MeasuresArgs measures = null;
            host.MeasuresRecieved += (s, e) => measures = e;
            // Only the value and the end time are checked, and the measure must be mapped back to
            // the same line instance.
            _server.RaiseMeasure((uint)_line.ID, 1, 2, 230.5, 0, new DateTime(2024, 3, 7), new DateTime(2024, 3, 7, 0, 30, 0), 0, 0);
            Until(() => measures != null);
            var measure = measures.Measures.Single();
            Assert.Same(_line, measure.Object);
            Assert.Equal(230.5, measure.Measure.Value);
            Assert.Equal(new DateTime(2024, 3, 7, 0, 30, 0), measure.Measure.TimeEnd);

            // Stop removes the server's objects and clears the line's link to its sandbox object.
            host.Stop();
            Assert.Empty(_server.Objects);
            Assert.Null(_line.SandboxObject);
        }

        [Fact]
        public void ReportsADiagnosticAndACrashAsRefused()
        {
            var host = Start();
            // A concurrent queue is used because the refusal handler may run on another thread
            // than the test.
            var refusals = new System.Collections.Concurrent.ConcurrentQueue<DiagnosticEventArgs>();
            host.SandboxRefused += (s, e) => refusals.Enqueue(e);

            // The diagnostic carries the line's ID, which the host must map back to _line.
            _server.ReportDiagnostic((int)SelfDiagnosticCode.sdcMemoryLeak, _line.ID, "leak");
            Until(() => refusals.Count == 1);
            _server.Crash();
            Until(() => refusals.Count == 2);

            var diagnostic = refusals.First();
            Assert.Equal(SelfDiagnosticCode.sdcMemoryLeak, diagnostic.Code);
            Assert.Same(_line, diagnostic.Object);
            Assert.Equal("leak", diagnostic.Message);
            Assert.Equal(SelfDiagnosticCode.sdcHostCrashed, refusals.Last().Code);
            // The crash report has no object attached.
            Assert.Null(refusals.Last().Object);
            host.Stop();
        }
    }
}
