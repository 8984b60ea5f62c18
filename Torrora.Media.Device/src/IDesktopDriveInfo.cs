namespace Torrora.Media.Device
{
    /// <summary>
    /// A drive on the computer that media is imported to (DesktopDriveInfo).
    /// </summary>
    public interface IDesktopDriveInfo : IDriveInfo
    {
    }
}
