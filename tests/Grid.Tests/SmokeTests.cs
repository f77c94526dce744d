using Xunit;
namespace Grid.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Runs() { Assert.Equal(4, VELRENIA.Utils.DateTimeExtensions.GetWeekOfYear(new System.DateTime(2019, 1, 22))); }
    }
}
