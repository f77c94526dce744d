/*
 * XML shapes for a tariff calendar: days with per-hour tariff numbers, weeks that list days by
 * index, and seasons that start at a given time and point to a week by index. Calendar gathers the
 * three arrays and a name. The indexes are plain ints, so nothing here checks that they fall
 * inside Calendar's Days or Weeks arrays.
 */
using System;

namespace Grid.Model.Tariffs
{
    public static class XmlSerialization
    {
        [Serializable]
        public class Day
        {
            public int[] HoursTariffs
            {
                get;
                set;
            }

            public string Name
            {
                get;
                set;
            } 
        }

        [Serializable]
        public class Week
        {
            public string Name
            {
                get;
                set;
            }

            public int[] DaysIndexes
            {
                get;
                set;
            } 
        }

        [Serializable]
        public class Season
        {
            public string Name
            {
                get;
                set;
            }

            public DateTime StartTime
            {
                get;
                set;
            }

            public int WeekIndex
            {
                get;
                set;
            } 
        }

        /// <summary>
        /// Unlike the other three classes, Calendar has no Serializable attribute, which
        /// XmlSerializer does not need.
        /// </summary>
        public class Calendar
        {
            public Day[] Days
            {
                get;
                set;
            }

            public Week[] Weeks
            {
                get;
                set;
            }

            public Season[] Seasons
            {
                get;
                set;
            }

            public string Name
            {
                get;
                set;
            }
        }
    }
}
