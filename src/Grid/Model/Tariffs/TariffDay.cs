/*
 * A named day of 24 hourly tariff values, all 1 at first; the array is returned directly, so
 * callers edit it in place.
 */
using System.Linq;

namespace Grid.Model.Tariffs
{
    public class TariffDay
    {
        private readonly int[] _hoursTariffs;

        public TariffDay()
        {
            _hoursTariffs = Enumerable.Repeat(1, 24).ToArray();
        }

        public int[] HoursTariffs
        {
            get { return _hoursTariffs; }
        }

        public string Name { get; set; }
    }
}
