// Stand-in for the DLMS/COSEM meter behind the sandbox's device driver: the real driver sends the
// DlmsCosemCommand packets that the configurator writes into an agent's command-data property to a
// meter over the channel, and writes the meter's answer into the agent's command-result property.
// Neither the driver nor a meter can be had here, so each object of the stand-in server that gets
// such a packet has a simulated meter of its own, which does the work from the packet (decoded and
// encoded with the model's own DLMS code) and answers through the server as the driver would: the
// command's progress and state, then the result, the command id (4 bytes, little-endian) before the
// gzip-packed answer. SET stores values by CID/LN/attribute and GET returns them (an attribute never
// written answers with the error code 4, object undefined); the clock, the relay (disconnect
// control), the relay schedule (insert/delete methods) and the activity calendar are the meter's
// own state; ACTION and CORRECT_TIME change them; SELECTIVE_GET returns the load-profile rows of the
// asked interval, computed from a daily load curve and cut at the last clearing of the profile;
// IMAGE keeps the transferred bytes by module. A GET with an import file answers the items that
// the file (an earlier answer) holds from it.
namespace OPCSandboxLib
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Xml.Linq;
    using CompressionUtils;
    using VELRENIA.Model;
    using VELRENIA.Model.DLMS;
    using VELRENIA.Model.DLMS.Schedule;

    public class SimulatedMeter
    {
        private const uint CommandData = 1350, CommandResult = 608, CommandState = 1353, CommandProgress = 1351;
        private const string Clock = "8;0.0.1.0.0.255;2", RelayOutput = "70;0.0.96.3.10.255;2", RelayControl = "70;0.0.96.3.10.255;3";
        private const string Schedule = "10;0.0.13.0.128.255;2", ResetEnergy = "1;1.0.128.50.1.255;2", Restart = "1;1.0.128.50.0.255;2";
        private const string ProfileTime = "CID=8;LN=0.0.1.0.0.255;Att=2", ProfileEnergy = "CID=3;LN=1.0.1.29.0.255;Att=2";
        private const string ObjectUndefined = "4";

        private static readonly ConditionalWeakTable<SandboxObject, SimulatedMeter> Meters = new ConditionalWeakTable<SandboxObject, SimulatedMeter>();

        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly Dictionary<string, DateTime> _profilesCleared = new Dictionary<string, DateTime>();
        private readonly SortedDictionary<ushort, ScheduleTableEntry> _schedule = new SortedDictionary<ushort, ScheduleTableEntry>();
        private TimeSpan _clockShift;

        /// <summary>The meter that answers the object's commands.</summary>
        public static SimulatedMeter Of(SandboxObject device)
        {
            return Meters.GetValue(device, d => new SimulatedMeter());
        }

        /// <summary>The disconnect control's output: true while the load is connected.</summary>
        public bool Connected { get; private set; } = true;

        public int Restarts { get; private set; }

        /// <summary>The images transferred, by module.</summary>
        public Dictionary<Module, byte[]> Images { get; } = new Dictionary<Module, byte[]>();

        public DateTime Now
        {
            get { return DateTime.Now + _clockShift; }
        }

        internal static void Write(OPCSandBoxServer server, SandboxObject target, uint propertyId, object value)
        {
            var packet = value as byte[];
            if (propertyId != CommandData || packet == null || packet.Length == 0)
                return;
            XDocument command;
            lock (Meters)
                command = Of(target).Execute(XDocument.Load(new MemoryStream(packet.Inflate())));
            var answer = new MemoryStream();
            command.Save(answer);
            server.ChangeProperty(target.SMHandle, CommandProgress, 100d);
            server.ChangeProperty(target.SMHandle, CommandState, "Выполнено");
            server.ChangeProperty(target.SMHandle, CommandResult,
                BitConverter.GetBytes((int)command.Root.Attribute("ID")).Concat(answer.ToArray().Deflate()).ToArray());
        }

        /// <summary>Does the command and fills the answer into it.</summary>
        private XDocument Execute(XDocument command)
        {
            XElement body = command.Root.Elements().Single();
            string stamp = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
            foreach (XElement item in body.Elements("Item"))
            {
                string key = (string)item.Attribute("CID") + ";" + (string)item.Attribute("LN") + ";" + (string)item.Attribute("Att");
                switch (body.Name.LocalName)
                {
                    case "GET":
                        string value = Imported((string)body.Attribute("ImportFileName"), item) ?? Get(key);
                        if (value == null)
                            Fail(item, ObjectUndefined, "Объект не определён");
                        else
                            item.Value = value;
                        break;
                    case "SET":
                        Set(key, item.Value);
                        break;
                    case "ACTION":
                        if (!Act((string)item.Attribute("CID"), (string)item.Attribute("LN"), (string)item.Attribute("Att"), item.Value))
                            Fail(item, ObjectUndefined, "Метод не определён");
                        break;
                    case "SELECTIVE_GET":
                        Profile(item, (string)item.Attribute("LN"), Time((string)body.Attribute("Begin")), Time((string)body.Attribute("End")));
                        break;
                }
                item.SetAttributeValue("TimeStamp", stamp);
            }
            if (body.Name.LocalName == "CORRECT_TIME")
                _clockShift += TimeSpan.FromSeconds(string.IsNullOrEmpty(body.Value) ? 0 : int.Parse(body.Value, CultureInfo.InvariantCulture));
            else if (body.Name.LocalName == "IMAGE")
                Images[(Module)(int)body.Attribute("Module")] = body.Value.Split(' ').Where(b => b.Length != 0).Select(b => Convert.ToByte(b, 16)).ToArray();
            return command;
        }

        private string Get(string key)
        {
            switch (key)
            {
                case Clock:
                    return Hex(new OctetDateTime(Now).SerializeWithType());
                case RelayOutput:
                    return Connected ? "1" : "0";
                case RelayControl:
                    return Connected ? "1" : "0";
                case Schedule:
                    var table = new ScheduleTable();
                    foreach (ScheduleTableEntry entry in _schedule.Values)
                        table.Items.Add(entry);
                    return Hex(table.SerializeWithType());
            }
            string value;
            return _values.TryGetValue(key, out value) ? value : null;
        }

        private void Set(string key, string value)
        {
            if (key == Clock)
            {
                var clock = new OctetDateTime();
                clock.Deserialize(Bytes(value), 0);
                _clockShift = clock.AsDateTime - DateTime.Now;
                return;
            }
            if (key == Schedule)
            {
                _schedule.Clear();
                foreach (ScheduleTableEntry entry in new ScheduleTable(Bytes(value)).Items)
                    _schedule[entry.Number] = entry;
                return;
            }
            _values[key] = value;
            if (key == ResetEnergy)
            {
                // Energy registers: class 3, LN 1.0.c.8.e.255.
                foreach (string energy in _values.Keys.Where(k => k.StartsWith("3;1.0.") && k.Split(';')[1].Split('.')[3] == "8").ToList())
                    _values[energy] = "0";
            }
            else if (key == Restart)
                Restarts++;
        }

        /// <summary>Runs a method of a COSEM object; false when the object has no such method.</summary>
        private bool Act(string classId, string logicalName, string method, string argument)
        {
            switch (classId + ";" + method)
            {
                case "70;1":
                case "70;2":
                    Connected = method == "2";
                    return true;
                case "7;1":
                    _profilesCleared[logicalName] = Now;
                    return true;
                case "20;1":
                    // The passive calendar (attributes 6 to 9) becomes the active one (2 to 5).
                    for (int att = 6; att <= 9; att++)
                    {
                        string passive;
                        if (_values.TryGetValue("20;" + logicalName + ";" + att, out passive))
                            _values["20;" + logicalName + ";" + (att - 4)] = passive;
                    }
                    return true;
                case "10;2":
                    var entry = new ScheduleTableEntry();
                    entry.Deserialize(Bytes(argument), 0);
                    _schedule[entry.Number] = entry;
                    return true;
                case "10;3":
                    var range = new DeleteMethodStruct();
                    range.Deserialize(Bytes(argument), 0);
                    foreach (ushort number in _schedule.Keys.Where(n => n >= range.FirstIndex && n <= range.LastIndex).ToList())
                        _schedule.Remove(number);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The profile's rows in the interval: the capture time and the energy of the period (Wh),
        /// every 30 minutes for a load profile (D = 99), every day otherwise.
        /// </summary>
        private void Profile(XElement item, string logicalName, DateTime? begin, DateTime? end)
        {
            TimeSpan period = logicalName.Split('.')[2] == "99" ? TimeSpan.FromMinutes(30) : TimeSpan.FromDays(1);
            DateTime cleared, last = end ?? Now;
            DateTime first = begin ?? last.AddDays(-1);
            if (_profilesCleared.TryGetValue(logicalName, out cleared) && cleared > first)
                first = cleared;
            first = new DateTime((first.Ticks + period.Ticks - 1) / period.Ticks * period.Ticks);
            item.Add(new XElement("Columns", new[] { ProfileTime, ProfileEnergy }.Select((code, i) =>
            {
                var obis = CommandSerializer.DisassembleOBISCode(code);
                return new XElement("Column", new XAttribute("Index", i), new XAttribute("CID", obis.aCID), new XAttribute("LN", obis.aLN), new XAttribute("Att", obis.aAtt));
            })));
            var rows = new XElement("Rows");
            for (DateTime time = first; time <= last && time <= Now; time += period)
            {
                double energy = (100 + 10 * time.Hour) * period.TotalHours;
                rows.Add(new XElement("Row", new XAttribute("Index", rows.Elements().Count()),
                    new XElement("Cell", time.ToString(CultureInfo.InvariantCulture)), new XElement("Cell", energy.ToString(CultureInfo.InvariantCulture))));
            }
            item.Add(rows);
        }

        /// <summary>The item's value in the import file (an earlier answer), or null.</summary>
        private static string Imported(string fileName, XElement item)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return null;
            XElement found = XDocument.Load(fileName).Descendants("Item").FirstOrDefault(i => i.Attribute("ErrMsg") == null &&
                new[] { "CID", "LN", "Att" }.All(a => (string)i.Attribute(a) == (string)item.Attribute(a)));
            return found?.Value;
        }

        private static void Fail(XElement item, string code, string message)
        {
            item.SetAttributeValue("ErrCode", code);
            item.SetAttributeValue("ErrMsg", message);
        }

        private static DateTime? Time(string text)
        {
            return text == null ? (DateTime?)null : DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        private static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        /// <summary>Hex text, with or without spaces between the bytes.</summary>
        private static byte[] Bytes(string hex)
        {
            hex = hex.Replace(" ", string.Empty);
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }
    }
}
