// Stand-in for the drivers of the data miner's devices (part of the sandbox server stand-in): the
// ZigBee coordinator of a mobile channel and the SPODES meters on it, as plug-ins would play them,
// answering the commands the miner pushes (005/006). The coordinator answers a net-map query with the
// meters configured on its channel (NetMap XML; a periodic query answers after its first period).
// A meter answers a query by interval with cumulative energy readings computed for the asked
// interval, an event-log query with one event a day and its last-event date, a time
// synchronisation with its clock difference (then its clock is right), a current-data query with
// the clock difference as a measure, and the DLMS clock GET/SET packets. Its clock difference (ms,
// meter minus computer) starts at 0 and can be set by ClockDifference.
namespace OPCSandboxLib
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using CompressionUtils;
    using IntervalType = global::Grid.Measures.IntervalType;

    public static class MinerDevices
    {
        private const uint Coordinator = 900001;
        private const uint QueryNetMap = 700005, QueryCurrentData = 700010, SyncTime = 700011, QueryEventsLogByInterval = 700013,
            QueryByInterval = 700015, DlmsPacket = 700039;
        private const uint NetMapResult = 710005, DlmsResult = 710039, MeterEvent = 701001;
        private const uint Begin = 356, End = 300, ProfileType = 1410, AdditionalData = 10000, OptionalData = 10001, ResultCode = 10002,
            RawCommandData = 10007, ReadData = 10008, Scan = 10009, SerialNumber = 987, DeviceAddress = 40, EventsTimestamp = 1739;
        private const uint CommonEnergyPlus = 1200900, TimeDifference = 1200902, PowerSM230PlusMSL = 1200905;
        private const uint Cumulative = 0, Average = 1, Instant = 0;

        /// <summary>The device type (dictionary id) of each meter driver's agent type.</summary>
        private static readonly Dictionary<uint, uint> DeviceTypes = new Dictionary<uint, uint> { { 900020, 900016 } };

        private static readonly ConcurrentDictionary<SandboxObject, double> Clocks = new ConcurrentDictionary<SandboxObject, double>();

        static MinerDevices()
        {
            OPCSandBoxServer.RegisterDevice(OPCBase.ObjectType.Module, (int)Coordinator, AnswerCoordinator);
            foreach (var agentType in DeviceTypes.Keys)
                OPCSandBoxServer.RegisterDevice(OPCBase.ObjectType.Module, (int)agentType, AnswerMeter);
        }

        /// <summary>Makes sure the drivers are registered.</summary>
        public static void Register()
        {
        }

        /// <summary>Sets a meter's clock difference (ms, meter minus computer).</summary>
        public static void ClockDifference(SandboxObject meter, double milliseconds)
        {
            Clocks[meter] = milliseconds;
        }

        public static double ClockDifference(SandboxObject meter)
        {
            return Clocks.TryGetValue(meter, out var difference) ? difference : 0;
        }

        private static bool AnswerCoordinator(OPCSandBoxServer server, SandboxCommand command)
        {
            if (command.TypeId != QueryNetMap)
                return false;
            Task.Delay((int)command.Period).ContinueWith(t => server.Answer(command, ObjectCommandResult.ocrSuccessed, (int)NetMapResult,
                new Dictionary<uint, object> { { Scan, NetMap(server, command.Object) } }));
            return true;
        }

        private static string NetMap(OPCSandBoxServer server, SandboxObject coordinator)
        {
            var meters = server.Objects.Where(o => o.ParentSBHandle == coordinator.ParentSBHandle && DeviceTypes.ContainsKey(o.SubType));
            return new XElement("NetMap", new XElement("ZigBee", meters.Select(m => new XElement("Device",
                new XAttribute("Type", DeviceTypes[m.SubType]), new XAttribute("Id", m.Number), new XAttribute("ParentId", 0),
                new XAttribute("SerNo", Value(m, SerialNumber) ?? m.Number.ToString()), new XAttribute("NetAddr", Value(m, DeviceAddress) ?? m.Number),
                new XAttribute("CommQuality", 2))))).ToString();
        }

        private static bool AnswerMeter(OPCSandBoxServer server, SandboxCommand command)
        {
            var meter = command.Object;
            switch (command.TypeId)
            {
                case QueryByInterval:
                    RaiseProfile(server, command);
                    break;
                case QueryEventsLogByInterval:
                    var end = (DateTime)Arg(command, End);
                    for (var day = ((DateTime)Arg(command, Begin)).Date.AddHours(12); day <= end; day = day.AddDays(1))
                        server.RaiseObjectEvent(meter.SMHandle, (int)MeterEvent, 1, day);
                    server.ChangeProperty(meter.SMHandle, EventsTimestamp, end);
                    break;
                case SyncTime:
                    server.RaiseMeasure(meter.SMHandle, TimeDifference, Instant, Math.Abs(ClockDifference(meter)), Average, DateTime.Now, DateTime.Now, 0, 0);
                    ClockDifference(meter, 0);
                    break;
                case QueryCurrentData:
                    server.RaiseMeasure(meter.SMHandle, PowerSM230PlusMSL, Instant, ClockDifference(meter), Average, DateTime.Now, DateTime.Now, 0, 0);
                    break;
                case DlmsPacket:
                    return AnswerDlms(server, command);
                default:
                    return false;
            }
            server.Answer(command, ObjectCommandResult.ocrSuccessed, 0, new Dictionary<uint, object> { { 1351, 1d }, { 646, "Выполнено" } });
            return true;
        }

        /// <summary>
        /// The readings of the asked interval, each ending on a step of it: asked as the holes
        /// killer asks (begin, end, kind of query) or as the downloader does (begin, end, profile
        /// type 0 half-hour, 2 day, 3 month). The counter grows by a rate of the meter's number.
        /// </summary>
        private static void RaiseProfile(OPCSandBoxServer server, SandboxCommand command)
        {
            var begin = Arg(command, OptionalData) as DateTime? ?? (DateTime)Arg(command, Begin);
            var end = Arg(command, AdditionalData) as DateTime? ?? (DateTime)Arg(command, End);
            IntervalType interval;
            if (Arg(command, OptionalData) != null)
                interval = new[] { IntervalType.Instant, IntervalType.HalfHourV1, IntervalType.HourV1,
                    IntervalType.NightV1, IntervalType.CurrentMonth }[Convert.ToInt32(Arg(command, ResultCode) ?? 1)];
            else
                interval = new Dictionary<int, IntervalType> { { 2, IntervalType.Day }, { 3, IntervalType.Month } }
                    .TryGetValue(Convert.ToInt32(Arg(command, ProfileType) ?? 0), out var profile) ? profile : IntervalType.Heh30Min;
            Func<DateTime, DateTime> next = interval == IntervalType.Month || interval == IntervalType.CurrentMonth ? t => t.AddMonths(1)
                : interval == IntervalType.Day || interval == IntervalType.NightV1 ? t => t.AddDays(1)
                : interval == IntervalType.HourV1 ? (Func<DateTime, DateTime>)(t => t.AddHours(1)) : t => t.AddMinutes(30);
            var start = Align(begin, next);
            var readings = new List<Tuple<DateTime, DateTime, double>>();
            double rate = 1 + command.Object.Number % 5 / 10.0;
            for (var t = start; next(t) <= end; t = next(t))
                readings.Add(Tuple.Create(t, next(t), Math.Round((next(t) - new DateTime(2000, 1, 1)).TotalHours * rate, 3)));
            if (readings.Count > 0)
                server.RaiseMeasures(command.Object.SMHandle, CommonEnergyPlus, (uint)interval, Cumulative, readings);
        }

        /// <summary>The first step boundary at or after the time (steps counted from midnight, or from the month's first).</summary>
        private static DateTime Align(DateTime time, Func<DateTime, DateTime> next)
        {
            var t = next(time.Date) > time.Date.AddDays(1) ? new DateTime(time.Year, time.Month, 1) : time.Date;
            while (t < time)
                t = next(t);
            return t;
        }

        /// <summary>
        /// A GET of the clock (0.0.1.0.0.255) answers the packet with the meter's time filled in
        /// (4 bytes, then gzip); a SET puts the meter's clock right.
        /// </summary>
        private static bool AnswerDlms(OPCSandBoxServer server, SandboxCommand command)
        {
            XDocument packet = XDocument.Load(new MemoryStream(((byte[])Arg(command, RawCommandData)).Inflate()));
            var get = packet.Root.Element("GET");
            if (get == null)
            {
                ClockDifference(command.Object, 0);
                server.Answer(command, ObjectCommandResult.ocrSuccessed, 0, new Dictionary<uint, object> { { 1351, 1d }, { 646, "Выполнено" } });
                return true;
            }
            var now = DateTime.Now.AddMilliseconds(ClockDifference(command.Object));
            short deviation = (short)-TimeZoneInfo.Local.GetUtcOffset(now).TotalMinutes;
            var clock = new List<byte> { 0x09, 0x0C, (byte)(now.Year >> 8), (byte)now.Year, (byte)now.Month, (byte)now.Day, (byte)((int)now.DayOfWeek == 0 ? 7 : (int)now.DayOfWeek),
                (byte)now.Hour, (byte)now.Minute, (byte)now.Second, (byte)(now.Millisecond / 10), (byte)(deviation >> 8), (byte)deviation, 0 };
            foreach (var item in get.Elements("Item"))
            {
                item.SetAttributeValue("TimeStamp", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
                item.Value = string.Join(" ", clock.Select(b => b.ToString("X2")));
            }
            var xml = Encoding.GetEncoding(1251).GetBytes(packet.Declaration + packet.ToString(SaveOptions.DisableFormatting));
            var reply = new byte[4].Concat(xml.Deflate()).ToArray();
            server.Answer(command, ObjectCommandResult.ocrSuccessed, (int)DlmsResult, new Dictionary<uint, object> { { ReadData, reply } });
            return true;
        }

        private static object Arg(SandboxCommand command, uint propertyType)
        {
            return command.Args.Where(a => a.Item1 == propertyType).Select(a => a.Item3).FirstOrDefault();
        }

        private static object Value(SandboxObject obj, uint propertyType)
        {
            return obj.Values.TryGetValue(propertyType, out var value) && value != null && !"".Equals(value) ? value : null;
        }
    }
}
