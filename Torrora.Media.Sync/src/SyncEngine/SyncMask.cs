/*
 * Bit flags that combine; for example, TaggedDesktopItem | BlacklistedDeviceItem is 9, and None is
 * 0.
 */
using System;

namespace Torrora.Media.Sync.SyncEngine
{
    [Flags]
    enum SyncMask
    {
        TaggedDesktopItem = 1,

        TaggedDeviceItem = 2,

        BlacklistedDesktopItem = 4,

        BlacklistedDeviceItem = 8,
        UserBlacklistedItem=32,
        None = 0,
    }
}
