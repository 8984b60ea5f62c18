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
        // Names the media sync engine (Torrora.Media.Sync) uses for the desktop thumbnail databases.
        PictureDesktop = Pictures, VideoDesktop = Videos, DocsDesktop = Docs,
    }
}
