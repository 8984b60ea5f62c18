/*
 * Unit for time values, with Second explicitly zero and Millisecond explicitly one.
 */
using System.Windows.Threading;

namespace CalneVio.Common.Converters
{
    public enum TimeUnit
    {
        Second=0,
        Millisecond=1,
    }
}
