/*
 * Integration tests for metering and event storage on the shared fixture database. The address
 * space is mocked so that ObjectById and GetObjectByID return mocks carrying just the requested
 * id; events read back therefore get their source and type without a real space. Metering tests
 * cover the write for one key, filtering, Last aggregation and hole finding. Event tests cover
 * putting, reading by interval, acknowledging, commenting, counting by ack filter and paged
 * reading through NewGetEventsPacket. Each test uses object ids of its own (10, 20–21, 30–31,
 * 40–41, 50) because the database is shared by the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AddressSpaceStorage;
using Grid.Events;
using Grid.Measures;
using Moq;
using Xunit;
using MeasureType = Grid.Measures.Type;

namespace Grid.Tests.Storage
{
    [Collection("PostgreSQL")]
    public class MeteringsAndEventsStorageTests : IClassFixture<PostgresDatabase>
    {
        private static readonly DateTime T0 = new DateTime(2024, 3, 15, 0, 0, 0);
        /// <summary>
        /// Day differs from HalfHour only in its interval type, which lets the filter test show
        /// that the channel must match.
        /// </summary>
        private static readonly ChannelDescription HalfHour = new ChannelDescription(MeasureType.CommonEnergyPlus, IntervalType.HalfHourV1, ValueInterpretation.Avarage);
        private static readonly ChannelDescription Day = new ChannelDescription(MeasureType.CommonEnergyPlus, IntervalType.Day, ValueInterpretation.Avarage);
        private readonly DbMeteringsStorage _meterings;
        private readonly DbEventsStorage _events;

        public MeteringsAndEventsStorageTests(PostgresDatabase db)
        {
            var space = new Mock<IAddressSpace>();
            // Returns passes the requested id on, so each call gets a mock with that id.
            space.Setup(s => s.ObjectById(It.IsAny<int>())).Returns((int id) => Object(id));
            space.Setup(s => s.Dictionary.GetObjectByID(It.IsAny<int>())).Returns((int id) => Mock.Of<IObjectDefinition>(d => d.ID == id));
            _meterings = new DbMeteringsStorage(db.Dal);
            _events = new DbEventsStorage(db.Dal, space.Object);
        }

        private static IObjectBase Object(int id) => Mock.Of<IObjectBase>(o => o.Id == id);

        /// <summary>
        /// Slot n spans from 30·n to 30·n+30 minutes after T0; slot 2, for example, is 01:00–01:30.
        /// </summary>
        private static Metering HalfHourMetering(int idObject, int slot, double value) => new Metering
        {
            IdObject = idObject, Channel = HalfHour, Value = value,
            TimeBegin = T0.AddMinutes(30 * slot), TimeEnd = T0.AddMinutes(30 * slot + 30)
        };

        [Fact]
        public void MeteringPutTwiceForOneKeyKeepsOneRowWithTheLaterValue()
        {
            var added = new List<Metering>();
            // MeteringsAdded reports both puts, 1.5 and then 2.5, even though storage keeps a
            // single row.
            _meterings.MeteringsAdded += (s, e) => added.AddRange(e.Meterings);
            _meterings.PutMeterings(new[] { HalfHourMetering(10, 0, 1.5) });
            _meterings.PutMeterings(new[] { HalfHourMetering(10, 0, 2.5) });

            // Single shows that two puts for the same object, channel and interval keep one row,
            // holding the later value.
            var stored = _meterings.GetMeterings(new MeteringRequestParams(new[] { Object(10) }, new[] { HalfHour }) { AggregationByChannels = Aggregation.Avarage }).Single();
            Assert.Equal(2.5, stored.Value);
            Assert.Equal(new[] { 1.5, 2.5 }, added.Select(m => m.Value.Value));
        }

        [Fact]
        public void GetMeteringsFiltersByObjectChannelAndInterval()
        {
            _meterings.PutMeterings(new[]
            {
                HalfHourMetering(20, 0, 1), HalfHourMetering(20, 1, 2), HalfHourMetering(20, 2, 3), HalfHourMetering(21, 1, 9),
                new Metering { IdObject = 20, Channel = Day, Value = 7, TimeBegin = T0, TimeEnd = T0.AddMinutes(60) }
            });

            // Begin and End are 01:00 and 01:30. Slots 1 and 2 come back with values 2 and 3, and
            // slot 1 is kept although it begins before Begin. Slot 0, object 21 and the Day
            // reading are left out.
            var found = _meterings.GetMeterings(new MeteringRequestParams(new[] { Object(20) }, new[] { HalfHour })
                { AggregationByChannels = Aggregation.Avarage, Begin = T0.AddMinutes(60), End = T0.AddMinutes(90) });
            Assert.Equal(new double?[] { 2, 3 }, found.Select(m => m.Value));
            Assert.All(found, m => Assert.Equal(IntervalType.HalfHourV1, m.Channel.IntervalType));
            // With Last, one reading comes back: the latest slot's value, 3.
            var last = _meterings.GetMeterings(new MeteringRequestParams(new[] { Object(20) }, new[] { HalfHour }) { AggregationByChannels = Aggregation.Last });
            Assert.Equal(3, last.Single().Value);
        }

        [Fact]
        public void GetMeteringHolesFindsTheGapBetweenStoredReadings()
        {
            // Object 30 has slots 0 and 3, so slots 1 and 2 are missing; object 31's reading
            // belongs to another object.
            _meterings.PutMeterings(new[] { HalfHourMetering(30, 0, 1), HalfHourMetering(30, 3, 1), HalfHourMetering(31, 5, 1) });

            // The range reaches a day either way, yet only the gap between the stored readings is
            // reported, from T0+30 to T0+90 minutes.
            var hole = _meterings.GetMeteringHoles(new MeteringHolesRequestParams(30, HalfHour, T0.AddDays(-1), T0.AddDays(1))).Single();
            Assert.Equal(new object[] { 30, IntervalType.HalfHourV1, T0.AddMinutes(30), T0.AddMinutes(90) },
                new object[] { hole.Identity.IdObject, hole.Identity.IntervalType, hole.Begin, hole.End });
        }

        /// <summary>
        /// Each event is received 5 seconds after it happens; source and type are mocks that carry
        /// only ids.
        /// </summary>
        private static Event NewEvent(int source, int type, DateTime time) => new Event
        {
            Source = Object(source), EventObjectType = Mock.Of<IObjectDefinition>(d => d.ID == type),
            TimeEvent = time, TimeReceipt = time.AddSeconds(5), Value = 1, PrevValue = 0
        };

        [Fact]
        public void EventsArePutReadByIntervalAcknowledgedAndCommented()
        {
            // The milliseconds make the time comparisons below show that event times come back
            // exactly.
            var inside = NewEvent(40, 7, T0.AddMinutes(10).AddMilliseconds(250));
            var other = NewEvent(40, 7, T0.AddMinutes(20).AddMilliseconds(500));
            // The event two days later and the event from object 41 lie outside the read below.
            Assert.True(_events.PutEvents(new EventBase[] { inside, other, NewEvent(40, 7, T0.AddDays(2)), NewEvent(41, 7, T0.AddMinutes(10)) }));

            // Events are passed here as EventId; the acknowledgement and the comment must come
            // back on the matching rows.
            _events.Ack(new EventId[] { inside }, "operator", "seen");
            _events.Comment(new EventId[] { other }, "later");

            // Reads object 40 within the first hour; the order asserted below is by event time.
            var read = _events.GetEvents(new[] { Object(40) }, T0, T0.AddHours(1), null).Cast<Event>().ToList();
            Assert.Equal(new[] { inside.TimeEvent, other.TimeEvent }, read.Select(e => e.TimeEvent));
            Assert.Equal(new object[] { true, "operator", "seen" }, new object[] { read[0].Ack, read[0].AckFamily, read[0].Comment });
            Assert.Equal(new object[] { false, "later", 40, 7 }, new object[] { read[1].Ack, read[1].Comment, read[1].Source.Id, read[1].EventObjectType.ID });
            // No time bounds are set, and only one of object 40's events was acknowledged.
            var acked = new EventsRequestParams { AckFilter = AckFilter.AckOnly };
            acked.AddObject(40);
            Assert.Equal(1, _events.GetEventsCount(acked));
        }

        [Fact]
        public void PagedStartGetReturnsItsPackets()
        {
            // Five events of object 50, one minute apart starting at T0.
            _events.PutEvents(Enumerable.Range(0, 5).Select(i => NewEvent(50, 8, T0.AddMinutes(i))).ToList());
            var request = new EventsRequestParamsFull();
            request.AddObject(50);
            request.AddSortDirection(new SortDirection(EventColumn.EventTime, System.ComponentModel.ListSortDirection.Descending));
            // With the descending sort, the result is minutes 3, 2 and 1: one row is skipped and
            // three are taken.
            request.SetLimit(1, 3);
            // Two per packet splits the three rows into packets 0 and 1.
            _events.PacketSize = 2;
            var packets = new List<EventsPacket>();
            var done = new ManualResetEventSlim();
            // Packets arrive through the event after StartGet returns, so IsLast sets the signal
            // the test waits on.
            _events.NewGetEventsPacket += (s, e) => { packets.Add(e.Packet); if (e.Packet.IsLast) done.Set(); };

            var result = _events.StartGet(request);

            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            // EventsCount is the full count of five, not the three rows in the limited page.
            Assert.Equal(5, result.EventsCount);
            Assert.Equal(new[] { 0, 1 }, packets.Select(p => p.Index));
            Assert.All(packets, p => Assert.Equal(result.RequestId, p.RequestId));
            Assert.Equal(new[] { T0.AddMinutes(3), T0.AddMinutes(2), T0.AddMinutes(1) }, packets.SelectMany(p => p.Data).Select(d => d.EventTime));
        }
    }
}
