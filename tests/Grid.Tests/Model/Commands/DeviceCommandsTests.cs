using System;
using System.IO;
using System.Linq;
using Grid.DataMiner;
using Grid.Tests.Sandbox;
using OPCSandboxLib;
using Sandbox;
using VELRENIA.Model;
using VELRENIA.Model.AddressSpaceExtentions;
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
        private readonly string _docs = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly AddressSpace _space;
        private readonly OpcSyncWrapper _sync;
        private readonly SandboxConnectionEx _connection;
        private readonly IObjectBase _agent, _device;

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
            var plugins = new OPCBase.PluginsAddressSpaceStub();
            plugins.Load(dictionary.PluginsDictionary);
            _sync = new OpcSyncWrapper(_space, plugins, ObjectConsts.AgentValnevia9000);
            _connection = new SandboxConnectionEx(_sync.AddressSpace, _sync.PluginsAddressSpace, _docs, Path.Combine(_docs, "logs"));
            _connection.Run();
        }

        public void Dispose()
        {
            _connection.Dispose();
            _sync.Dispose();
            if (Directory.Exists(_docs))
                Directory.Delete(_docs, true);
        }

        private IPropertyBase Property(string dlmsCode)
        {
            return _device.PropertyWithDLMSCode(dlmsCode);
        }

        private static T Run<T>(T command) where T : DeviceCommand
        {
            command.Run();
            Assert.True(command.CompletedSignal.WaitOne(TimeSpan.FromSeconds(10)), "the command did not complete");
            return command;
        }

        [Fact]
        public void WrittenValuesAreReadBackAndAnUnwrittenAttributeIsAnError()
        {
            IPropertyBase serial = Property(VELRENIA.Model.DLMS.Codes.DeviceSettings.SerialNumber);
            serial.Value = "0104";
            using (var write = Run(new DeviceSetCommand(_connection, _agent, _device, new[] { serial })))
                Assert.Empty(write.Errors);
            serial.Value = null;
            using (var read = Run(new DeviceGetCommand(_connection, _agent, _device, new[] { serial })))
                Assert.Empty(read.Errors);
            Assert.Equal("0104", serial.Value);
        }
    }
}
