/*
 * Holds a thumbnail and date-taken pair seeded with default values, and adds a bitwise flag test
 * for EmbeddedInfoType.
 */
using System;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers.Common;

namespace CalneVio.Media.Controllers.Common
{
    public static class EmbeddedInfoTypeExtensions
    {
        public static bool HasFlag(this EmbeddedInfoType properties, EmbeddedInfoType flag)
        {
            // True only if every bit of flag is set in properties. A zero flag always gives true.
            return (properties & flag) == flag;
        }
    }

    public class EmbeddedInfo
    {
        public EmbeddedInfo(object defaultThumb, object defaultDateTaken)
        {
            Thumbnail = defaultThumb;
            DateTaken = defaultDateTaken;
        }

        public Object Thumbnail { get; set; }
        public Object DateTaken { get; set; }
    }
}
