/*
 * Holds a named list of Measures identifiers and round-trips it through XML by way of the
 * XmlSerialization.ConfigDisplay proxy, whose ids are plain ints. Save builds the proxy and
 * serializes it. Both Load overloads deserialize that proxy and cast each int back to Measures, so
 * an int with no named member still loads as an unnamed enum value.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection.Emit;
using System.IO;
using System.Xml.Serialization;

namespace Grid.Model.Display
{
    public class ConfigDisplay
    {
        public ConfigDisplay()
        {
            // Starts with an empty array so that Save's cast over Ids works on a new instance that
            // never had Ids assigned.
            Ids = new Measures[] {};
        }

        public Measures[] Ids
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }

        public void Save(Stream stream)
        {
            if(stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            var proxy = IndicatorProxy();
            // The serializer is built from the proxy type, which is the same type that Load reads
            // back.
            var serializer = new XmlSerializer(proxy.GetType());
            serializer.Serialize(stream, proxy);
        }

        public static ConfigDisplay Load(Stream stream)
        {
            if(stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(XmlSerialization.ConfigDisplay));
            var displayStore = (XmlSerialization.ConfigDisplay)xmlSerializer.Deserialize(stream);
            return new ConfigDisplay()
            {
                Name = displayStore.Name,
                Ids = displayStore.Ids.Select(x=>(Measures)x).ToArray(),
            };
        }

        public static ConfigDisplay Load(byte[] buffer)
        {
            if(buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            return Load(new MemoryStream(buffer));
        }

        private XmlSerialization.ConfigDisplay IndicatorProxy()
        {
            return new XmlSerialization.ConfigDisplay()
            {
                Name = Name,
                Ids = Ids.Cast<int>().ToArray()
            };
        }
    }
}
