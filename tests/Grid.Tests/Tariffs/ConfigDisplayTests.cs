/*
 * Round-trips a display config through Save and Load on a memory stream, checking that its
 * Cyrillic name and its measure ids come back unchanged.
 */
using System.IO;
using Grid.Model.Display;
using Xunit;

namespace Grid.Tests.Tariffs
{
    public class ConfigDisplayTests
    {
        [Fact]
        public void XmlRoundTripKeepsNameAndMeasures()
        {
            var config = new ConfigDisplay { Name = "Табло", Ids = new[] { Grid.Model.Display.Measures.PowerS, Grid.Model.Display.Measures.PowerSa } };
            var stream = new MemoryStream();
            config.Save(stream);

            var loaded = ConfigDisplay.Load(stream.ToArray());

            Assert.Equal("Табло", loaded.Name);
            Assert.Equal(config.Ids, loaded.Ids);
            // The raw UTF-8 text is checked too, so the ids must appear as plain int elements in
            // the saved XML.
            Assert.Contains("<int>500035</int>", System.Text.Encoding.UTF8.GetString(stream.ToArray()));
        }
    }
}
