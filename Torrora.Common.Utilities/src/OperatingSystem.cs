namespace Torrora.Common.Utilities
{
    /// <summary>
    /// Unsupported and Unknown are separate values, so code can distinguish an OS it recognizes but
    /// does not support from one it cannot identify.
    /// </summary>
    public enum OperatingSystem
    {
        XP,
        Vista,
        Windows7,
        Unsupported,
        Unknown,
        // Names the media thumbnail services (Torrora.Media) use.
        WindowsVista = Vista,
        Win7 = Windows7,
        WinXP = XP
    }
}
