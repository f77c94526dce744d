using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AddressSpaceStorage.DAL;
using Grid;
using Grid.Events;
using Thread.Utils;
using static AddressSpaceStorage.DAL.DbObjects;

namespace AddressSpaceStorage
{
    /// <summary>
    /// The events in the PROTOCOL table, through the DAL of StorageFactory. An event is keyed by
    /// its source object, its time and its type (the dictionary id of its event object type);
    /// the address space gives the objects and types back when events are read.
    /// </summary>
    public class DbEventsStorage : IEventStorage, IEventsStorage2
    {
        /// <summary> Events in one packet of StartGet </summary>
        public int PacketSize { get; set; } = 1000;

        private readonly IDalFactory _dalFactory;
        private readonly IAddressSpace _addressSpace;
        private readonly HashSet<int> _cancelledRequests = new HashSet<int>();
        private int _lastRequestId;

        public DbEventsStorage(IDalFactory dalFactory, IAddressSpace addressSpace)
        {
            _dalFactory = dalFactory;
            _addressSpace = addressSpace;
        }

        public event EventHandler<NewGetEventsPacketArgs> NewGetEventsPacket;

        /// <summary>
        /// False when the events could not be stored; then none of them is.
        /// </summary>
        public bool PutEvents(IEnumerable<EventBase> events)
        {
            var now = DateTime.UtcNow;
            using (var dal = _dalFactory.GetDal())
            {
                try
                {
                    dal.BeginTransaction();
                    foreach (var e in events.Select(ev => ev.Simplify()))
                        dal.AddEvents(new TblEvents
                        {
                            IdObject = e.IdSource,
                            IdCodeEvent = e.IdEventObjectType,
                            TimeEvent = e.TimeEvent,
                            TimeReceipt = e.TimeReceipt,
                            ValueFormula = e.Value,
                            PrevValueFormula = e.PrevValue,
                            Ack = e.Ack ? 1 : 0,
                            AckTime = e.AckTime,
                            AckFamily = e.AckFamily,
                            Comment = e.Comment,
                            TimeInsert = now
                        });
                    dal.CommitTransaction();
                    return true;
                }
                catch (Exception ex)
                {
                    NLog.LogManager.GetCurrentClassLogger().Error(ex, "PutEvents");
                    dal.RollbackTransaction();
                    return false;
                }
            }
        }

        /// <summary>
        /// The events of the sources (of every object not deleted when sources is null) whose
        /// time lies in the interval, both ends included and open where null. With timeZoneId
        /// the bounds are in that zone and the events' times are given in it; else as stored.
        /// </summary>
        public IEnumerable<EventBase> GetEvents(IEnumerable<IObjectBase> sources, DateTime? timeBegin, DateTime? timeEnd, string timeZoneId)
        {
            var zone = string.IsNullOrEmpty(timeZoneId) ? null : TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
            Func<DateTime?, DateTime?> toStored = t => t == null || zone == null ? t : TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(t.Value, DateTimeKind.Unspecified), zone);
            Func<DateTime, DateTime> fromStored = t => zone == null ? t : TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(t, DateTimeKind.Utc), zone);
            DateTime? begin = toStored(timeBegin), end = toStored(timeEnd);
            var ids = sources?.Select(s => s.Id).ToList();
            IEnumerable<TblEvents> rows;
            using (var dal = _dalFactory.GetDal())
            {
                if (begin.HasValue && end.HasValue)
                    rows = ids == null ? dal.GetEvents(begin.Value, end.Value) : dal.GetEvents(ids, begin.Value, end.Value);
                else if (begin.HasValue || end.HasValue)
                    rows = ids == null ? dal.GetEvents(begin ?? end.Value, begin.HasValue) : dal.GetEvents(ids, begin ?? end.Value, begin.HasValue);
                else
                    rows = ids == null ? dal.GetEvents() : dal.GetEvents(ids);
                rows = rows.ToList();
            }
            return rows.OrderBy(r => r.TimeEvent).Select(r => new SimpleEvent
            {
                IdSource = r.IdObject,
                IdEventObjectType = r.IdCodeEvent,
                TimeEvent = fromStored(r.TimeEvent),
                TimeReceipt = fromStored(r.TimeReceipt),
                Value = r.ValueFormula,
                PrevValue = r.PrevValueFormula,
                Ack = r.Ack != 0,
                AckTime = r.AckTime,
                AckFamily = r.AckFamily,
                Comment = r.Comment,
                TimeInsert = r.TimeInsert
            }.Complcate(_addressSpace)).ToList();
        }

        public void Ack(IEnumerable<EventId> events, string who, string comment)
        {
            using (var dal = _dalFactory.GetDal())
                dal.AckEvents(Keys(events), DateTime.UtcNow, who, comment);
        }

        public void Comment(IEnumerable<EventId> events, string comment)
        {
            using (var dal = _dalFactory.GetDal())
                dal.CommentEvents(Keys(events), comment);
        }

        private static List<TblEvents> Keys(IEnumerable<EventId> events)
        {
            return events.Select(e => e.SimplifyId()).Select(e => new TblEvents { IdObject = e.IdSource, IdCodeEvent = e.IdEventObjectType, TimeEvent = e.TimeEvent }).ToList();
        }

        public int GetEventsCount(EventsRequestParams requestParams)
        {
            using (var dal = _dalFactory.GetDal())
                return dal.GetEventsCount(requestParams);
        }

        /// <summary>
        /// Counts the events at once; then reads them on a worker and hands them on in packets of
        /// PacketSize through NewGetEventsPacket, the last one marked, until the request is
        /// cancelled. An empty result gives one empty last packet.
        /// </summary>
        public StartGetResult StartGet(EventsRequestParamsFull requestParams)
        {
            var requestId = Interlocked.Increment(ref _lastRequestId);
            var count = GetEventsCount(requestParams);
            Task.Run(() =>
            {
                List<TblEvents2> rows;
                using (var dal = _dalFactory.GetDal())
                    rows = dal.GetEvents(requestParams).ToList();
                var index = 0;
                do
                {
                    lock (_cancelledRequests)
                        if (_cancelledRequests.Remove(requestId))
                            return;
                    var data = rows.Skip(index * PacketSize).Take(PacketSize).Select(r => new EventData(r.RowNumber, r.IdObject,
                        r.IdObject_Code_Event, r.Value_Formula, r.Time_Event, r.Time_Receipt, r.Severity, r.Ack != 0, r.Ack_Time,
                        r.Ack_Family_Name, r.Comment, r.Prev_Value_Formula)).ToArray();
                    var isLast = (index + 1) * PacketSize >= rows.Count;
                    new NewGetEventsPacketArgs(new EventsPacket(requestId, index, isLast, data)).Raise(this, ref NewGetEventsPacket);
                    index++;
                    if (isLast)
                        return;
                } while (true);
            });
            return new StartGetResult(requestId, count);
        }

        public void CancelRequest(int requestId)
        {
            lock (_cancelledRequests)
                _cancelledRequests.Add(requestId);
        }
    }
}
