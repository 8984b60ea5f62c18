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
        Secondary = 1 << 1
    }
}
