/*
 * Parses an XML network map, given as bytes or a string, into three lists of device records, one
 * per link section: PLC, ZigBee and RF. Both constructors build an XmlReader through
 * CreateReaderSettings, load it into an XPathDocument and pass it to ParseXml, which runs one
 * XPath query per section through GetDevices. The three properties are set only during
 * construction, and a missing section yields an empty list rather than null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace Grid.DataMiner
{
    /// <summary>
    /// Карта сети устройств, полученная в формате XML
    /// </summary>
    public class NetMap
    {
        public const int GoneId = 65535;

        private const string RootNode = "NetMap";
        private const string PlcNode = "PLC";
        private const string ZigBeeNode = "ZigBee";
        private const string RfNode = "RF";
        private const string DeviceNode = "Device";

        private const string PlcNodesXPath = "/NetMap/PLC/Device";
        private const string ZigBeeNodesXPath = "/NetMap/ZigBee/Device";
        private const string RfNodesXPath = "/NetMap/RF/Device";

        private const string DeviceTypeAttr = "Type";
        private const string DeviceNodeIdAttr = "Id";
        private const string DeviceParentNodeIdAttr = "ParentId";
        private const string DeviceSerialNumberAttr = "SerNo";
        private const string DeviceAddressAttr = "NetAddr";
        private const string DeviceCommunicationQualityAttr = "CommQuality";

        public IEnumerable<Device> DevicesOnPlc { get; private set; }
        public IEnumerable<Device> DevicesOnZigBee { get; private set; }
        public IEnumerable<Device> DevicesOnRf { get; private set; }

        public NetMap(byte[] xmlData)
        {
            using (var reader = XmlReader.Create(new MemoryStream(xmlData), CreateReaderSettings()))
            {
                var document = new XPathDocument(reader);
                ParseXml(document);
            }
        }

        public NetMap(string xmlData)
        {
            using (var reader = XmlReader.Create(new StringReader(xmlData), CreateReaderSettings()))
            {
                var document = new XPathDocument(reader);
                ParseXml(document);
            }
        }

        /// <summary>
        /// With the DTD ignored and a null resolver, DOCTYPE declarations are skipped and no
        /// external entities are fetched while reading.
        /// </summary>
        private static XmlReaderSettings CreateReaderSettings()
        {
            return new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null
            };
        }

        /// <summary>
        /// Reads each matched Device element in document order; GetAttribute returns an empty
        /// string for a missing attribute, which SerialNumber keeps as is but which makes Convert
        /// throw FormatException for the numeric attributes, so one incomplete element makes the
        /// constructor throw. CommQuality is cast without a range check: "2" becomes Excellent,
        /// while 7 yields an unnamed enum value.
        /// </summary>
        private IEnumerable<Device> GetDevices(XPathDocument xmlNetMap, string xPath)
        {
            var iterator = xmlNetMap.CreateNavigator().Select(xPath);
            // A List is returned so callers can enumerate the result repeatedly without rerunning
            // the query.
            var devices = new List<Device>();
            while (iterator.MoveNext())
            {
                var node = iterator.Current;
                var device = new Device
                {
                    SerialNumber = node.GetAttribute(DeviceSerialNumberAttr, string.Empty),
                    Type = Convert.ToInt32(node.GetAttribute(DeviceTypeAttr, string.Empty)),
                    Address = Convert.ToUInt32(node.GetAttribute(DeviceAddressAttr, string.Empty)),
                    CommunicationQuality = (CommunicationQuality)Convert.ToInt32(node.GetAttribute(DeviceCommunicationQualityAttr, string.Empty)),
                    Id = Convert.ToInt32(node.GetAttribute(DeviceNodeIdAttr, string.Empty)),
                    ParentId = Convert.ToInt32(node.GetAttribute(DeviceParentNodeIdAttr, string.Empty))
                };
                devices.Add(device);
            }
            return devices;
        }

        private void ParseXml(XPathDocument xmlDoc)
        {
            DevicesOnPlc = GetDevices(xmlDoc, PlcNodesXPath);
            DevicesOnZigBee = GetDevices(xmlDoc, ZigBeeNodesXPath);
            DevicesOnRf = GetDevices(xmlDoc, RfNodesXPath);
        }

        public class Device
        {
            public int Id;
            public int ParentId;
            public string SerialNumber;
            public uint Address;
            public CommunicationQuality CommunicationQuality;
            /// <summary>
            /// Keeps -100 only on Device objects built without setting Type; GetDevices always
            /// assigns Type from the attribute.
            /// </summary>
            public int Type = -100;
        }

        /// <summary>
        /// GetDevices creates only plain Device objects, so the parser never fills NetKey.
        /// </summary>
        public class Communicator : Device
        {
            public string NetKey;
        }

        public enum CommunicationQuality
        {
            [Description("Нет связи")]
            Bad = 0,
            [Description("Нормальная связь")]
            Good = 1,
            [Description("Отличная связь")]
            Excellent = 2,
            [Description("Неизвестно")]
            Unknown = 255,

            // The same values under the names 005 uses.
            CommunicatesPassively = Good,
            CommunicatesActively = Excellent
        }
    }
}
