/*
 * Contract that, for one meter or many, an interval type and a time range, yields
 * MeteringGetInterval entries naming a meter and the span to request.
 */
using System.Collections.Generic;
using Grid.Measures;

namespace Grid.DataMiner
{
    public interface IMeteringsChecker
    {
        IEnumerable<MeteringGetInterval> CheckMeter(IObjectBase meter, IntervalType interval, System.DateTime startTime,
            System.DateTime endTime);

        IEnumerable<MeteringGetInterval> CheckMeters(IEnumerable<IObjectBase> meters, IntervalType interval,
            System.DateTime startTime, System.DateTime endTime);
    }
}
