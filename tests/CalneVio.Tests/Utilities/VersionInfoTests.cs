/*
 * Checks that VersionInfo fills a missing fourth part with zero and orders versions by each part's
 * numeric value.
 */
using Torrora.Common.Utilities;
using Xunit;

namespace CalneVio.Tests.Utilities
{
    public class VersionInfoTests
    {
        [Fact]
        public void ParsesPartsAndComparesNumerically()
        {
            var older = new VersionInfo("5.0.9");
            var newer = new VersionInfo("5.0.10.2");

            Assert.Equal("5.0.9.0", older.ToString());
            Assert.Equal(10, newer.MajorRevision);
            // As text, 10 would sort before 9.
            Assert.True(newer > older);
            Assert.Equal(new VersionInfo("5.0.9.0"), older);
        }
    }
}
