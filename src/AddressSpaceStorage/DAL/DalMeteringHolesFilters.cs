/*
 * Builds a SQL query that reports gaps in METERINGS. For each row that matches the filter, a
 * correlated subquery takes the latest TIME_END at or before that row's TIME_BEGIN among all
 * METERINGS rows with the same object, type, aggregate and average. The pair is returned when that
 * end is earlier than the begin. ToSql puts the filter condition into the template's single {0}
 * placeholder.
 */
using System;
using System.Linq;
using System.Text;

namespace AddressSpaceStorage.DAL
{
    public class DalMeteringHolesFilters
    {
        public ChannelInfoBase[] Channels;
        public int[] ObjectIds;
        public DateTime Begin;
        public DateTime End;

        const string SqlQueryTemplate = @"
SELECT *
FROM 
  (SELECT DISTINCT
          IDOBJECT as ObjectId,
          IDTYPE_OBJECT as TypeId,
          IDOBJECT_AGGREGATE as ValueInterpretation,
          IDOBJECT_AVERAGE as IntervalType, 
          (SELECT MAX(TIME_END)
             FROM METERINGS I2
             WHERE I2.IDOBJECT = I.IDOBJECT AND
                   I2.IDTYPE_OBJECT = I.IDTYPE_OBJECT AND
                   I2.IDOBJECT_AGGREGATE = I.IDOBJECT_AGGREGATE AND
                   I2.IDOBJECT_AVERAGE = I.IDOBJECT_AVERAGE AND
                   TIME_END <= I.TIME_BEGIN) AS HoleBegin,
          TIME_BEGIN AS HoleEnd
   FROM
     (SELECT *
      FROM METERINGS
      WHERE {0}) I) A
WHERE HoleBegin < HoleEnd
ORDER BY ObjectId,
         TypeId,
         ValueInterpretation,
         IntervalType,
         HoleEnd";

        public string ToSql()
        {
            var sql = new StringBuilder();

            // ObjectIds and Channels must be non-null; an empty ObjectIds just drops the object
            // filter.
            if (ObjectIds.Any())
            {
                sql.Append(string.Format("IDOBJECT IN ({0})", String.Join(", ", ObjectIds)));
                sql.Append(" AND ");
            }

            string channelsCondition = String.Join(" or ", Channels.Select(ch => string.Format("(IDTYPE_OBJECT = {0} AND IDOBJECT_AVERAGE = {1} AND IDOBJECT_AGGREGATE = {2})", ch.Type, ch.IntervalType, ch.ValueInterpretation)));
            sql.Append(string.Format("({0})", channelsCondition));
            // The time window is added only when both bounds are set; leaving either at its
            // sentinel drops both, and the comparisons are strict.
            if (Begin != DateTime.MinValue && End != DateTime.MaxValue)
            {
                sql.Append(string.Format(@" AND TIME_BEGIN > '{0}' AND TIME_END < '{1}'", Begin.SqlTime(), End.SqlTime()));
            }

            return String.Format(SqlQueryTemplate, sql);
        }
    }
}
