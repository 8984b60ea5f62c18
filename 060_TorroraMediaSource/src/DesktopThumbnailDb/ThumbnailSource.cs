namespace Torrora.Media.Source.DesktopThumbnailDb
{
    /// <summary>
    /// Kinds of media a thumbnail can come from.
    /// </summary>
    public enum ThumbnailSource
    {
        Pictures,
        Videos,
        Docs,
        Music,
    }
}
