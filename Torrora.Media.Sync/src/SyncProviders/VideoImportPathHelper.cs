using Microsoft.Practices.Unity;
using Torrora.Application.Utilities;
using Torrora.Common.Filesystem;
using Torrora.Media.Device;

namespace Torrora.Media.Sync.SyncProviders
{
    /// <summary>
    /// Class extends <see cref="ImportPathHelper"/> to deal with importing video related functionality.
    /// </summary>
    public class VideoImportPathHelper : ImportPathHelper
    {
        /// <summary>
        /// Gets the import path.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="device">The device.</param>
        /// <returns></returns>
        public override IFolderPath GetImportPath(IUnityContainer container, IGallaViaInfo device)
        {
            // The setting name must match the one used in SetImportPath so that reads and writes
            // hit the same key.
            return GetImportPath(container, device, "VideoImportFolder", RegistryManagerMediaSync.GetVideoImportPath);
        }

        /// <summary>
        /// Sets the import path.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="pin">The pin.</param>
        /// <param name="folderPath">The folder path.</param>
        public override void SetImportPath(IUnityContainer container, uint pin, IFolderPath folderPath)
        {
            // The key must stay identical to the one used in GetImportPath.
            SetImportPath(container, pin, folderPath, "VideoImportFolder");
        }

        /// <summary>
        /// Gets the media source.
        /// </summary>
        public override MediaSource MediaSource
        {
            get { return MediaSource.ImportVideo; }
        }

        /// <summary>
        /// Gets the full path of the my <media type> folder.
        /// </summary>
        /// <returns></returns>
        protected override IFolderPath GetDefaultImportPathRoot()
        {
            // The default root is a GallaVia subfolder of the user's videos folder; a device
            // name may be appended under it.
            return SpecialFolders.MyVideos.Combine("GallaVia");
        }
    }
}
