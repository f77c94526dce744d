using System;
using System.Collections.Generic;
using System.Linq;
using AddressSpaceStorage.DAL;
using Grid;
using Grid.Measures;
using Thread.Utils;
using static AddressSpaceStorage.DAL.DbObjects;
using MeasureType = Grid.Measures.Type;

namespace AddressSpaceStorage
{
    /// <summary>
    /// The miner's meterings in the METERINGS table, through the DAL of StorageFactory: a channel
    /// is the DAL's key (IDTYPE_OBJECT = type, IDOBJECT_AVERAGE = interval, IDOBJECT_AGGREGATE =
    /// value interpretation), STATUS the validity.
    /// </summary>
    public class DbMeteringsStorage : IMeteringsStorage
    {
        private readonly IDalFactory _dalFactory;

        public DbMeteringsStorage(IDalFactory dalFactory)
        {
            _dalFactory = dalFactory;
        }

        public event EventHandler<MeteringsAddedArgs> MeteringsAdded;

        /// <summary>
        /// A metering of the same object, channel and end replaces the stored one. Meterings
        /// without a value are not stored.
        /// </summary>
        public void PutMeterings(IEnumerable<Metering> meterings)
        {
            var stored = meterings.Where(m => m.Value.HasValue).ToList();
            if (stored.Count == 0)
                return;
            var now = DateTime.UtcNow;
            using (var dal = _dalFactory.GetDal())
                dal.AddOrUpdateMeterings(stored.Select(m => new TblMeterings
                {
                    Idobject = m.IdObject,
                    IdtypeObject = (int)m.Channel.Type,
                    IdobjectAverage = (int)m.Channel.IntervalType,
                    IdobjectAggregate = (int)m.Channel.ValueInterpretation,
                    TimeBegin = m.TimeBegin,
                    TimeEnd = m.TimeEnd,
                    Status = (int)m.Status,
                    ValueMetering = m.Value.Value,
                    TimeInsert = now
                }).ToList());
            new MeteringsAddedArgs(stored).Raise(this, ref MeteringsAdded);
        }

        /// <summary>
        /// The meterings of each object on each channel, in the order of their ends; with
        /// Aggregation.Last only the latest of each.
        /// </summary>
        public IEnumerable<Metering> GetMeterings(MeteringRequestParams requestParams)
        {
            var filters = new DalMeteringsFilters
            {
                Channels = requestParams.Objects.SelectMany(o => requestParams.Channels.Select(ch =>
                    new ChannelInfo(o.Id, (int)ch.Type, (int)ch.IntervalType, (int)ch.ValueInterpretation))).ToList(),
                TimeBegin = requestParams.Begin,
                TimeEnd = requestParams.End
            };
            IEnumerable<TblMeterings> rows;
            using (var dal = _dalFactory.GetDal())
                rows = requestParams.AggregationByChannels == Aggregation.Last ? dal.GetLastMeterings(filters) : dal.GetMeterings(filters);
            return rows.OrderBy(r => r.TimeEnd).Select(r => new Metering
            {
                Channel = new ChannelDescription((MeasureType)r.IdtypeObject, (IntervalType)r.IdobjectAverage, (ValueInterpretation)r.IdobjectAggregate),
                IdObject = r.Idobject,
                Value = r.ValueMetering,
                Status = (Validity)(r.Status ?? 0),
                TimeBegin = r.TimeBegin,
                TimeEnd = r.TimeEnd
            }).ToList();
        }

        /// <summary>
        /// The gaps between stored meterings of the channels between From and To.
        /// </summary>
        public IEnumerable<MeteringHole> GetMeteringHoles(MeteringHolesRequestParams requestParams)
        {
            var filters = new DalMeteringHolesFilters
            {
                Channels = requestParams.Channels.Select(ch => new ChannelInfoBase((int)ch.Type, (int)ch.IntervalType, (int)ch.ValueInterpretation)).ToArray(),
                ObjectIds = requestParams.ObjectId.HasValue ? new[] { requestParams.ObjectId.Value } : new int[0],
                Begin = requestParams.From,
                End = requestParams.To
            };
            using (var dal = _dalFactory.GetDal())
                return dal.GetMeteringHoles(filters).Select(h => new MeteringHole
                {
                    Identity = new MeteringIdentity { IdObject = h.ObjectId, Type = (MeasureType)h.TypeId, IntervalType = (IntervalType)h.IntervalType },
                    Begin = h.HoleBegin,
                    End = h.HoleEnd
                }).ToList();
        }
    }
}
