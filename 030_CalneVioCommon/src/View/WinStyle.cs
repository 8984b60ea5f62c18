using System;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Only 1 and 2 are defined, and the two can be combined as 3.
    /// </summary>
    [Flags]
    public enum WinStyle
    {
        NO_ICON = 1,
        NO_CLOSE = 2
    }
}
