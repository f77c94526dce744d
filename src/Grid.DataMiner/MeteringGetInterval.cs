/*
 * Pairs a meter with a start and end time, the item type IMeteringsChecker returns; the
 * constructor stores the arguments as given, without checking their order.
 */
using System;

namespace Grid.DataMiner
{
    /// <summary>
    /// Параметры запроса для обновления прибора
    /// </summary>
    public class MeteringGetInterval
    {
        public IObjectBase Meter;
        public DateTime StartTime;
        public DateTime EndTime;

        public MeteringGetInterval(IObjectBase meter, DateTime startTime, DateTime endTime)
        {
            Meter = meter;
            StartTime = startTime;
            EndTime = endTime;
        }
    }
}
