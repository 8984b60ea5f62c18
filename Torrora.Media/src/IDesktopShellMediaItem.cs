namespace Torrora.Media
{
    /// <summary>
    /// A plain desktop file shown among the syncable items without a media type of its own
    /// (Torrora.Media.Source DesktopShellMediaItem); FullPathOrNull reads its FilePath.
    /// </summary>
    public interface IDesktopShellMediaItem : IDiscreteMediaItem
    {
    }
}
