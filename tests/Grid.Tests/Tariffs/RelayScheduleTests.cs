/*
 * Builds one valid relay schedule, copies it and checks that the copy equals the original and
 * passes the checker. Each theory case then breaks a single rule in a fresh schedule and expects
 * the checker to report the matching resource message. The expected text is read from the resource
 * class by property name, so the test follows whatever culture those resources resolve to.
 */
using System;
using System.Linq;
using Grid.Model.Schedule.Relay;
using Xunit;
using R = Common.Strings.Properties.Resources;

namespace Grid.Tests.Tariffs
{
    public class RelayScheduleTests
    {
        // On at 18:00, off at 07:00, with a night cut-off of phase A from 01:00 to 05:00.
        private static Schedule Good()
        {
            var night = new ScheduleNightMode { SwitchOffTime = TimeSpan.FromHours(1), SwitchOnTime = TimeSpan.FromHours(5), SwitchOffPhaseA = true };
            // The 10 given here is paired with the checker's second argument below, and passing 11
            // there instead makes the checker throw.
            return Schedule.Generate(10, TimeSpan.FromHours(18), TimeSpan.FromHours(7), night);
        }

        [Fact]
        public void GoodScheduleSurvivesXmlCopyAndPasses()
        {
            var schedule = Good();
            var copy = schedule.Copy();

            // Pins how many records Generate produces for these arguments.
            Assert.Equal(44, copy.RecordsCount);
            Assert.True(schedule.Equals(copy));
            Assert.Empty(ScheduleChecker.GetScheduleErrors(copy, 10, 10));
            // ToList forces the enumeration, since the throw may only surface once the errors are
            // read.
            Assert.Throws<ArgumentException>(() => ScheduleChecker.GetScheduleErrors(copy, 11, 10).ToList());
        }

        [Theory]
        [InlineData("nightEqual", nameof(R.SwitchOnTimeCannotEqualsSwitchOffTime))]
        [InlineData("recordEqual", nameof(R.SwitchOnTimeCannotEqualsSwitchOffTime))]
        [InlineData("nightOutside", nameof(R.ScheduleRecordMustContainsNightModeInterval))]
        [InlineData("tooLong", nameof(R.ScheduleRecordPeriodOutOfRange))]
        [InlineData("tooShort", nameof(R.ScheduleRecordPeriodOutOfRange))]
        [InlineData("twoMonths", nameof(R.ScheduleRecordBeginAndEndMustBeInSameMonth))]
        public void EachFaultIsReported(string fault, string resource)
        {
            var schedule = Good();
            var first = schedule[0];
            switch (fault)
            {
                case "nightEqual": schedule.NightMode.SwitchOnTime = schedule.NightMode.SwitchOffTime; break;
                case "recordEqual": first.SwitchOffTime = first.SwitchOnTime; break;
                // Switching off at 03:00 instead of 07:00 leaves the 01:00 to 05:00 night window
                // sticking out of the record's on-period.
                case "nightOutside": first.SwitchOffTime = TimeSpan.FromHours(3); break;
                // Moving the end one day either way pushes the record's length out of the allowed
                // range.
                case "tooLong": first.End = first.End.AddDays(1); break;
                case "tooShort": first.End = first.End.AddDays(-1); break;
                // The test expects record 3 to end at the last day of its month, so one extra day
                // crosses into the next.
                case "twoMonths": schedule[3].End = schedule[3].End.AddDays(1); break;
            }

            var errors = ScheduleChecker.GetScheduleErrors(schedule, 10, 10).ToList();

            // The resource is a static property, hence the null target, and NotNull catches a
            // missing name before the lookup is compared.
            var expected = (string)typeof(R).GetProperty(resource).GetValue(null);
            Assert.NotNull(expected);
            // Contains rather than a single match, because one fault may also trigger other
            // errors.
            Assert.Contains(errors, e => e.ErrorMessage == expected);
        }
    }
}
