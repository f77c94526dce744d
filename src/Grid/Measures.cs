using System;
using System.Collections.Generic;
using Grid.Measures;

namespace Grid
{
    /// <summary>
    /// Where the meterings of the devices are kept.
    /// </summary>
    public interface IMeteringsStorage
    {
        IEnumerable<Metering> GetMeterings(MeteringRequestParams requestParams);
        IEnumerable<MeteringHole> GetMeteringHoles(MeteringHolesRequestParams requestParams);
        void PutMeterings(IEnumerable<Metering> meterings);
        event EventHandler<MeteringsAddedArgs> MeteringsAdded;
    }
}

namespace Grid.Measures
{
    /// <summary>
    /// Measured quantity. A value is the id of the quantity's object type in the dictionary; a name
    /// ending in digits carries its id.
    /// </summary>
    public enum Type
    {
        CommonEnergyPlus = 1200900,
        DIFFERENCE_OF_TIME = 1200901,
        T_1200902 = 1200902,
        DevicesCurrentTimeDifference = T_1200902,
        PowerSM230LNB = 1200904,
        PowerSM230PlusMSL = 1200905
    }

    /// <summary>
    /// Interval a measure covers.
    /// </summary>
    public enum IntervalType
    {
        Instant,
        Heh30Min,
        HalfHourV1,
        HourV1,
        NightV1,
        Day,
        T_1DAY,
        Month,
        CurrentMonth,
        T_1MON
    }

    public enum ValueInterpretation
    {
        Cumulative,
        Avarage
    }

    /// <summary>
    /// Validity code of a measure, as the device reports it.
    /// </summary>
    public enum Validity : byte
    {
    }

    /// <summary>
    /// Source code of a measure, as the device reports it.
    /// </summary>
    public enum Source : byte
    {
    }

    /// <summary>
    /// How the meterings of several channels make one. AVERAGE and Avarage are one.
    /// </summary>
    public enum Aggregation
    {
        Last,
        Avarage,
        AVERAGE = Avarage
    }

    public enum Phase
    {
        None,
        A,
        B,
        C
    }

    /// <summary>
    /// One measure as a device hands it.
    /// </summary>
    public class Measure
    {
        public Type Type { get; set; }
        public IntervalType IntervalType { get; set; }
        public ValueInterpretation ValueInterpretation { get; set; }
        public double Value { get; set; }
        public DateTime TimeBegin { get; set; }
        public DateTime TimeEnd { get; set; }
        public Validity Validity { get; set; }
        public Source Source { get; set; }
    }

    /// <summary>
    /// A measure and the object it was taken on.
    /// </summary>
    public class ObjectMeasure
    {
        public IObjectBase Object { get; set; }
        public Measure Measure { get; set; }
    }

    /// <summary>
    /// A channel of meterings: the quantity, its interval and how its values add up.
    /// </summary>
    public class ChannelDescription
    {
        public ChannelDescription(Type type, IntervalType intervalType = IntervalType.Instant, ValueInterpretation valueInterpretation = ValueInterpretation.Avarage)
        {
            Type = type;
            IntervalType = intervalType;
            ValueInterpretation = valueInterpretation;
        }

        public Type Type { get; }
        public IntervalType IntervalType { get; }
        public ValueInterpretation ValueInterpretation { get; }
    }

    /// <summary>
    /// A stored metering of a device.
    /// </summary>
    public class Metering
    {
        public ChannelDescription Channel { get; set; }
        public int IdObject { get; set; }
        public double? Value { get; set; }
        public Validity Status { get; set; }
        public DateTime TimeBegin { get; set; }
        public DateTime TimeEnd { get; set; }
        public Type Type => Channel.Type;
    }

    /// <summary>
    /// Object and channel a hole lies in.
    /// </summary>
    public class MeteringIdentity
    {
        public int IdObject { get; set; }
        public Type Type { get; set; }
        public IntervalType IntervalType { get; set; }
    }

    /// <summary>
    /// A time span with no meterings.
    /// </summary>
    public class MeteringHole
    {
        public MeteringIdentity Identity { get; set; }
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
    }

    public class MeteringsAddedArgs : EventArgs
    {
        public MeteringsAddedArgs(IEnumerable<Metering> meterings)
        {
            Meterings = meterings;
        }

        public IEnumerable<Metering> Meterings { get; }
    }

    public class MeteringRequestParams
    {
        public MeteringRequestParams(IEnumerable<IObjectBase> objects, IEnumerable<ChannelDescription> channels)
        {
            Objects = objects;
            Channels = channels;
        }

        public IEnumerable<IObjectBase> Objects { get; }
        public IEnumerable<ChannelDescription> Channels { get; }
        public Aggregation AggregationByChannels { get; set; }
        /// <summary>The interval the meterings end in, both ends included; open where null.</summary>
        public DateTime? Begin { get; set; }
        public DateTime? End { get; set; }
    }

    /// <summary>
    /// Holes to find between From and To: of one object, or of every object when ObjectId is null.
    /// </summary>
    public class MeteringHolesRequestParams
    {
        public MeteringHolesRequestParams(int objectId, ChannelDescription channel, DateTime from, DateTime to)
            : this(new[] { channel }, from, to)
        {
            ObjectId = objectId;
        }

        public MeteringHolesRequestParams(IEnumerable<ChannelDescription> channels, DateTime from, DateTime to)
        {
            Channels = channels;
            From = from;
            To = to;
        }

        public int? ObjectId { get; }
        public IEnumerable<ChannelDescription> Channels { get; }
        public DateTime From { get; }
        public DateTime To { get; }
    }
}
