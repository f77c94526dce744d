/*
 * Reports the time intervals in which meters lack cumulative energy readings, so those intervals
 * can be requested again. CheckMeter queries the shared storage for one meter, and CheckMeters
 * joins the results for many meters.
 */
using System.Collections.Generic;
using System.Linq;
using Grid;
using Grid.Measures;

namespace Grid.DataMiner
{
    class MeteringsChecker : IMeteringsChecker
    {
        readonly IMeteringsStorage _storage;

        public IEnumerable<MeteringGetInterval> CheckMeter(IObjectBase meter, IntervalType interval, System.DateTime startTime, System.DateTime endTime)
        {
            // Readings are stored under the meter's device; one that has none in the period misses
            // all of it (the holes lie only between readings).
            var device = meter.GetDevice() ?? meter;
            var channel = new ChannelDescription(Grid.Measures.Type.CommonEnergyPlus, interval, ValueInterpretation.Cumulative);
            // Averaged readings for the device over the whole period serve only as a presence
            // test; an empty result returns the entire range as one interval and skips the hole
            // query.
            if (!_storage.GetMeterings(new MeteringRequestParams(new[] { device }, new[] { channel }) { AggregationByChannels = Aggregation.Avarage, Begin = startTime, End = endTime }).Any())
                return new[] { new MeteringGetInterval(meter, startTime, endTime) };
            var requestParams = new MeteringHolesRequestParams(
                device.Id,
                channel,
                startTime,
                endTime);
            // ToArray runs the hole query once, when the method is called, so enumerating the
            // result later maps the fetched holes without querying again.
            return _storage.GetMeteringHoles(requestParams)
                .ToArray()
                .Select(hole => new MeteringGetInterval(meter, hole.Begin, hole.End));
        }

        public IEnumerable<MeteringGetInterval> CheckMeters(IEnumerable<IObjectBase> meters, IntervalType interval, System.DateTime startTime, System.DateTime endTime)
        {
            // Intervals follow the order of the meters; a meter with no holes adds none.
            return meters.SelectMany(meter => CheckMeter(meter, interval, startTime, endTime));
        }

        public MeteringsChecker(IMeteringsStorage storage)
        {
            _storage = storage;
        }
    }
}
