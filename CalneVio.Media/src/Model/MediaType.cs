using System.Windows;

namespace CalneVio.Media.Model
{
    #region MediaType enum

    /// <summary>
    /// Lists all of the media type on the device.
    /// </summary>
    internal enum MediaType
    {
        /// <summary>
        /// Internal to this assembly. Options is listed with the media types even though it is not
        /// a media type.
        /// </summary>
        Music,
        Picture,
        Video,
        Podcast,
        Options
    }
    #endregion
}
