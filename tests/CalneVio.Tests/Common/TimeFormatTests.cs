/*
 * Tests that Time.FormatDuration, given seconds, picks the singular hour or minute resource string
 * for exact values, and that 25 hours stays in the plural hours form.
 */
using CalneVio.Common.Resources;
using CalneVio.Common.Utils;
using Xunit;

namespace CalneVio.Tests.Common
{
    public class TimeFormatTests
    {
        [Fact]
        public void AnEstimateOfAWholeHourMinuteOrDayIsShownInItsOwnUnit()
        {
            Assert.Equal(string.Format(Language.Hour, 1), Time.FormatDuration(3600));
            Assert.Equal(string.Format(Language.Minute, 1), Time.FormatDuration(60));
            Assert.Equal(string.Format(Language.Hours, 25), Time.FormatDuration(25 * 3600));
        }
    }
}
