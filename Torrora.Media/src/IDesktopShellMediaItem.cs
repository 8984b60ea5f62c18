namespace Torrora.Media
{
    /// <summary>
    /// A plain desktop file shown among the syncable items without a media type of its own
    /// (060 DesktopShellMediaItem); FullPathOrNull reads its FilePath.
    /// </summary>
    public interface IDesktopShellMediaItem : IDiscreteMediaItem
    {
    }
}
