/*
 * Window flash bits that combine with OR; Stop is 0, meaning no flag is set, and FlashAll is 1 |
 * 2.
 */
using System;
using System.ComponentModel;

namespace CalneVio.Common.Extensions
{
    [Flags]
    public enum WindowFlashOptions : uint
    {
        Stop = 0,
        FlashCaption = 1,
        FlashTray = 2,
        FlashAll = 3,
        UntilStopped = 4,

        [EditorBrowsable(EditorBrowsableState.Never)]
        UnusedForeground = 8,
        /// <summary>
        /// 12 is UntilStopped | UnusedForeground, and FlashAllUntilFocus adds FlashAll to give 15.
        /// </summary>
        UntilFocus = 12,    
        FlashAllUntilFocus = 15,
    }
}
