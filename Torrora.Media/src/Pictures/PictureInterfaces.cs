namespace Torrora.Media.Pictures
{
    /// <summary>
    /// A picture, on the desktop or the device (060 DesktopPicture, DevicePicture); as IVideo for videos.
    /// </summary>
    public interface IPicture : IVisualMediaItem
    {
    }

    /// <summary>
    /// A folder list of pictures (060 PictureList).
    /// </summary>
    public interface IPictureList : IFsdsList
    {
    }

    /// <summary>
    /// The desktop picture library (060 PictureLibrary); as IVideoLibrary for videos.
    /// </summary>
    public interface IPictureLibrary : IFsdsLibrary
    {
    }
}
