using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Services.Device.Interfaces;

namespace Torrora.Media.Device
{
    /// <summary>
    /// Extension method for IGallaViaInfo.
    /// </summary>
    public static class GallaViaInfoExtension
    {
        /// <summary>
        /// Determines whether the given path is on content store drive provided.
        /// </summary>
        /// <param name="gallaViaInfo">This <see cref="IGallaViaInfo"/> that is used for getting the content store drive to check whether the media
        /// path is on GallaVia.</param>
        /// <param name="path">Media path to check.</param>
        /// <returns> <c>true</c> if given path is on content store, <c>false</c> otherwise.</returns>
        public static bool IsPathOnContentStore(this IGallaViaInfo gallaViaInfo, IFullPath path)
        {
            // Only the path is checked here; a null gallaViaInfo is caught by the assertion in
            // GetContentStoreDrive.
            Validate.AssertNotNull(path);

            IGallaViaDriveInfo contentStoreDrive = gallaViaInfo.GetContentStoreDrive();
            // A device with no content store drive has no path on the content store, so the answer
            // is false rather than an error.
            if (contentStoreDrive == null)
            {
                return false;
            }
            // Only the root folders are compared, so any path on the same media volume counts,
            // however deep it sits.
            return path.RootFolderPath.Equals(contentStoreDrive.MediaPaths.MediaVolumeRootPath);
        }

        /// <summary>
        /// Gets the content store drive from the drives.
        /// </summary>
        /// <param name="gallaViaInfo">The <see cref="IGallaViaInfo"/> interface.</param>
        /// <returns>Content store drive of gallavia.</returns>
        public static IGallaViaDriveInfo GetContentStoreDrive(this IGallaViaInfo gallaViaInfo)
        {
            Validate.AssertNotNull(gallaViaInfo);
            // If several drives are flagged as content store, the first in Drives order wins; with
            // none the result is null.
            return gallaViaInfo.Drives.Where(d => d.IsContentStore).FirstOrDefault();
        }
    }
}
