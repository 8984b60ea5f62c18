/*
 * Video variant of ImportPath: it stores and reads its folder under the "VideoImportFolder" key,
 * reports MediaSource.VideosDevice and defaults to the My Videos folder, calling Initialize once
 * construction reaches it.
 */
#region

using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;

#endregion

namespace Torrora.Media.Import
{
    public class VideoImportPath : ImportPath
    {
        internal VideoImportPath(uint pin, string friendlyName, IUnityContainer container) : base(pin, friendlyName, container)
        {
            Initialize();
        }

        protected override void SetImportPath(IFolderPath folderPath)
        {
            // This key must match the one in GetImportPath, or a saved folder would never be read
            // back.
            SetImportPath(folderPath, "VideoImportFolder");
        }

        protected override IFolderPath GetImportPath()
        {
            return GetImportPath("VideoImportFolder");
        }

        protected override MediaSource GetMediaSource()
        {
            return MediaSource.VideosDevice;
        }

        protected override IFolderPath GetDefaultImportPathRoot()
        {
            return SpecialFolders.MyVideos;
        }
    }
}
