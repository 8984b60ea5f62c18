using Torrora.Common.Filesystem;

namespace Torrora.Media.Format
{
    /// <summary>
    /// A builder of <see cref="MediaFileInfo"/>.
    /// </summary>
    public interface IMediaFileInfoBuilder
    {

        /// <summary>
        /// Builds <see cref="MediaFileInfo"/> for the <paramref name="pathToFile"/>.
        /// </summary>
        /// <param name="pathToFile">The path to the media file.</param>
        /// <param name="retrieveEmbeddedImage">Indicate whether embedded image data should be read.</param>
        MediaFileInfo Build(IFilePath pathToFile, bool retrieveEmbeddedImage);
    }

}
