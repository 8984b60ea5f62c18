/*
 * Picture variant of ImportPath: it stores and reads its folder under the "PictureImportFolder"
 * key, reports MediaSource.PicturesDevice and defaults to the My Pictures folder, calling
 * Initialize once construction reaches it.
 */
#region

using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;

#endregion

namespace Torrora.Media.Import
{
    public class PictureImportPath : ImportPath
    {
        internal PictureImportPath(uint pin, string friendlyName, IUnityContainer container) : base(pin, friendlyName, container)
        {
            Initialize();
        }

        protected override void SetImportPath(IFolderPath folderPath)
        {
            // This key must match the one in GetImportPath, or a saved folder would never be read
            // back.
            SetImportPath(folderPath, "PictureImportFolder");
        }

        protected override IFolderPath GetImportPath()
        {
            return GetImportPath("PictureImportFolder");
        }

        protected override MediaSource GetMediaSource()
        {
            return MediaSource.PicturesDevice;
        }

        protected override IFolderPath GetDefaultImportPathRoot()
        {
            return SpecialFolders.MyPictures;
        }
    }
}
