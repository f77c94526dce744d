using System.ComponentModel;
using Grid.Events;
using Xunit;

namespace Grid.Tests.Events
{
    public class EventSortTests
    {
        // The storage pages events ordered by server time, object and device time; each column
        // must name a PROTOCOL column, or the ORDER BY list gets an empty entry.
        [Fact]
        public void StorageSortColumnsNameTheirSqlColumns()
        {
            Assert.Equal("[TIME_RECEIPT]", new SortDirection(EventColumn.TimeSrv).ToString());
            Assert.Equal("[IDOBJECT] DESC", new SortDirection(EventColumn.ObjectId, ListSortDirection.Descending).ToString());
            Assert.Equal("[TIME_EVENT]", new SortDirection(EventColumn.TimeDev).ToString());
        }
    }
}
