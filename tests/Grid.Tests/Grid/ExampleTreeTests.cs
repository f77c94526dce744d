/*
 * Builds the example address space and checks its shape. The root holds the server and the
 * external-devices node, and the RS-232 channel holds three agents. Each agent is paired both ways
 * with one of three devices under the external node, and each pairing made a folder under
 * TALSATORDocs. The second test removes a channel and then a device to check what goes with them.
 */
using System;
using System.IO;
using System.Linq;
using VELRENIA.Utils;
using Xunit;
using AddressSpaceExample = VELRENIA.AddressSpaceExample;

namespace Grid.Tests.AddressSpaces
{
    public class ExampleTreeTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own random folder, since xUnit builds a new instance per test;
        /// Dispose deletes it with everything inside.
        /// </summary>
        private readonly string _docs = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;

        public ExampleTreeTests()
        {
            // TalriVex makes a folder for each device paired with an agent, under TALSATORDocs.
            Environment.SetEnvironmentVariable("TALSATORDocs", _docs);
        }

        public void Dispose()
        {
            if (Directory.Exists(_docs))
                Directory.Delete(_docs, true);
        }

        private static AddressSpaceExample NewExample()
        {
            var dictionary = new Dictionary();
            dictionary.Load();
            return new AddressSpaceExample(dictionary);
        }

        /// <summary>
        /// Gives a name and number such as "Канал RS-232 01 #1", so names and numbering are checked
        /// together.
        /// </summary>
        private static string Describe(IObjectBase obj)
        {
            return obj.Name + " #" + obj.GetNumber();
        }

        [Fact]
        public void ExampleBuildsTheTreeItsCommentsDescribe()
        {
            AddressSpaceExample example = NewExample();
            IObjectBase root = example.AddressSpace.VELRENIARoot();
            IObjectBase server = root.ServerObject();

            Assert.Equal(new[] { root }, example.AddressSpace.Roots);
            Assert.Equal(new[] { "Сервер", "Внешние устройства" }, root.Children().Select(c => c.Name));
            Assert.Equal(new[] { "Канал RS-232 01 #1", "Канал TCP 01 #1" }, server.Children().Select(Describe));
            Assert.Same(example.RS232_Channel, server.Children().First());
            Assert.Same(example.TCP_Channel, server.Children().Last());
            Assert.Empty(example.TCP_Channel.Children());

            IObjectBase[] devices = { example.VALNEVIA_S_04_Device, example.VALNEVIA_S_04_Device2, example.VALNEVIA_S_04_Device3 };
            IObjectBase[] agents = example.RS232_Channel.Children().ToArray();
            // Agents and devices carry the same names and numbers, 1 to 3, in the same order.
            Assert.Equal(new[] { "МИР С-04 001 #1", "МИР С-04 002 #2", "МИР С-04 003 #3" }, agents.Select(Describe));
            Assert.Equal(new[] { "МИР С-04 001 #1", "МИР С-04 002 #2", "МИР С-04 003 #3" }, devices.Select(Describe));
            IObjectBase external = root.Children().Last();
            // The devices sit under the external node in the order they were made.
            Assert.Equal(devices, external.Children());
            Assert.All(agents, a => Assert.Equal(500004, a.Definition.ID));
            Assert.All(devices, d => Assert.Equal(500006, d.Definition.ID));
            Assert.Equal(devices, agents.Select(a => a.DeviceForAgent()));
            Assert.Equal(agents, devices.Select(d => d.AgentForDevice()));
            // Pairing gave each device its folder (one name with backslashes on Linux).
            Assert.Equal(3, Directory.GetFileSystemEntries(_docs, "*", SearchOption.AllDirectories).Count(d => d.Contains("МИР С-04_00")));

            // The empty example stops after PrepareVELRENIA: the root and its server, no channels.
            var dictionary = new Dictionary();
            dictionary.Load();
            // The empty example is built on a fresh dictionary of its own.
            var empty = new VELRENIA.AddressSpaceExampleEmpty(dictionary).AddressSpace;
            Assert.Equal(new[] { "Сервер" }, empty.VELRENIARoot().Children().Select(c => c.Name));
            Assert.Empty(empty.VELRENIARoot().ServerObject().Children());
        }
    
        [Fact]
        public void RemovingAChannelOrADeviceCascadesAsTalriVexRules()
        {
            AddressSpaceExample example = NewExample();
            AddressSpace space = example.AddressSpace;
            IObjectBase[] agents = example.RS232_Channel.Children().ToArray();
            IObjectBase shared = example.VALNEVIA_S_04_Device;
            // The first device gets a second agent, on the TCP channel.
            IObjectBase tcpAgent = space.AddObject(example.TCP_Channel, space.Dictionary.GetObjectByID(500004));
            space.AddLink(tcpAgent, shared, Relation.OwnedByAgent);

            // The channel's agents go; a device goes with its agent unless another agent holds it.
            space.RemoveObject(example.RS232_Channel);
            Assert.All(agents.Concat(new[] { example.RS232_Channel, example.VALNEVIA_S_04_Device2, example.VALNEVIA_S_04_Device3 }),
                o => Assert.Null(space.ObjectById(o.Id)));
            // The shared device survives because the TCP agent still holds it, and AgentForDevice
            // now returns that agent.
            Assert.Same(shared, space.ObjectById(shared.Id));
            Assert.Same(tcpAgent, shared.AgentForDevice());
            // Devices 2 and 3 left the external node with their agents; only the shared one stays
            // there.
            Assert.Equal(new[] { shared }, space.VELRENIARoot().Children().Last().Children());

            // A device takes all its agents with it.
            space.RemoveObject(shared);
            Assert.Null(space.ObjectById(tcpAgent.Id));
            Assert.Empty(example.TCP_Channel.Children());
        }
    }
}
