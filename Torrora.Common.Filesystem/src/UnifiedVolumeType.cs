namespace Torrora.Common.Filesystem
{
    using System;

    /// <summary>
    /// Flags values, so Primary and Secondary can be combined to mean both volumes.
    /// </summary>
    [Flags]
    public enum UnifiedVolumeType
    {
        None      = 0,
        Primary   = 1 << 0,
        Secondary = 1 << 1,
        // Names the media sync engine (Torrora.Media.Sync) uses: the device's internal storage and its removable card.
        Internal = Primary, Hdd = Primary, Removable = Secondary, Cdd = Secondary,
        // Names the media sources (Torrora.Media.Source) use for the device's metadata sources: its own store and the card.
        GallaVia = Primary, WindowsMedia = Secondary
    }
}
