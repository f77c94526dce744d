/*
 * Loads the shipped dictionary and checks the object types, relation rules and property
 * specifications the example tree relies on. It then loads a temporary copy of the dictionary file
 * through a connection string to show the same objects come back and an unknown id gives null.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Grid.Tests.Core
{
    public class DictionaryTests
    {
        private static Dictionary LoadShipped()
        {
            var dictionary = new Dictionary();
            dictionary.Load();
            return dictionary;
        }

        [Fact]
        public void ShippedDataHoldsTheTypesAndRulesOfTheExampleTree()
        {
            var dictionary = LoadShipped();
            var root = dictionary.GetObjectByID(500014);
            var server = dictionary.GetObjectByID(500000);
            var meter = dictionary.GetObjectByID(500006);

            // The root creates its server with it and holds the external-devices node TalriVex adds.
            var serverRule = dictionary.RelationBetweenObjects(root, server);
            Assert.Equal(1, serverRule.RequiredCount);
            Assert.Equal(-1, serverRule.GroupID);
            Assert.True(server.IsServer());
            // The external-devices node is found by its tag and only then checked against its id,
            // 502000.
            var external = root.Relations.Single(r => r.Object.CheckTag(TagID.ExternalDevices)).Object;
            Assert.Equal(502000, external.ID);
            Assert.True(dictionary.RelationBetweenObjects(external, meter).LimitCount > 0);

            // Each channel takes the meter through its agent: the agent type it holds holds the meter.
            foreach (var channel in new[] { 500019, 500017 }.Select(dictionary.GetObjectByID))
            {
                Assert.True(channel.IsLogicalChannel());
                // Single fails unless exactly one related type is an agent that itself holds the
                // meter type.
                var agent = channel.Relations.Select(r => r.Object).Single(o => o.IsAgent() && o.Relations.Any(r => r.Object == meter));
                Assert.Equal(500004, agent.ID);
                Assert.Equal(Relation.OwnedByAgent, dictionary.RelationBetweenObjects(agent, meter).Type);
            }
            Assert.True(meter.IsDevice());
            Assert.All(new[] { 500019, 500004, 500006 }, id =>
                Assert.Contains(dictionary.GetObjectByID(id).Properties, p => p.Type == PropertyType.Number));

            var activation = meter.Properties.Single(p => p.Type == PropertyType.TariffActivationTime);
            Assert.Equal("CID=20;LN=0.0.13.0.0.255;Att=10", activation.ProtocolSpecification("DLMS"));
            // A protocol key with no specification gives an empty string rather than null, since
            // Assert.Empty would throw on null.
            Assert.Empty(activation.ProtocolSpecification("DLMS_META"));

            // The OPC side: the server's OPC type is the root the plug-ins space loads.
            Assert.Same(dictionary.PluginsDictionary.Root, server.OPCObject);
            // The dictionary's meter property and the plug-ins dictionary's property 1431 are one
            // instance, not copies.
            Assert.Same(activation, dictionary.PluginsDictionary.GetPropertyByID(1431));
        }

        [Fact]
        public void ConnectionStringNamesTheFileAndUnknownIdsGiveNull()
        {
            var copy = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // CodeBase is a URI, so it is turned into a local path to find the data file beside
            // the assembly; copying it to a random temp name leaves the shipped file untouched.
            File.Copy(Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(Dictionary).Assembly.CodeBase).LocalPath), Dictionary.DefaultFileName), copy);
            try
            {
                var dictionary = new Dictionary { ConnectionString = OPCBase.Utils.CreateConnectionString(copy) };
                dictionary.Load();
                Assert.Equal(LoadShipped().Objects.Count(), dictionary.Objects.Count());
                Assert.Null(dictionary.GetObjectByID(123));
            }
            finally
            {
                // The copy is deleted even when an assertion fails.
                File.Delete(copy);
            }
        }
    }
}
