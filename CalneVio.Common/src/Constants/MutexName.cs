/*
 * Mutex names: on Windows the Global\\ prefix reaches every session, while Local stays within its
 * own session.
 */
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    [CoverageExclude]
    public static class MutexName
    {
        public const string Global = "Global\\CalneVio";
        public const string Local = "CalneVio";
    }
}
