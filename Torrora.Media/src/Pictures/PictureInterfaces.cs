namespace Torrora.Media.Pictures
{
    /// <summary>
    /// A picture, on the desktop or the device (Torrora.Media.Source DesktopPicture, DevicePicture); as IVideo for videos.
    /// </summary>
    public interface IPicture : IVisualMediaItem
    {
    }

    /// <summary>
    /// A folder list of pictures (Torrora.Media.Source PictureList).
    /// </summary>
    public interface IPictureList : IFsdsList
    {
    }

    /// <summary>
    /// The desktop picture library (Torrora.Media.Source PictureLibrary); as IVideoLibrary for videos.
    /// </summary>
    public interface IPictureLibrary : IFsdsLibrary
    {
    }
}
