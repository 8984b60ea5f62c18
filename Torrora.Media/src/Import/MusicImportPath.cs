/*
 * Music variant of ImportPath: it stores and reads its folder under the "MusicImportFolder" key,
 * reports MediaSource.MusicDevice and defaults to the My Music folder, calling Initialize once
 * construction reaches it.
 */
#region

using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;

#endregion

namespace Torrora.Media.Import
{
    public class MusicImportPath : ImportPath
    {
        internal MusicImportPath(uint pin, string friendlyName, IUnityContainer container) : base(pin, friendlyName, container)
        {
            Initialize();
        }

        protected override void SetImportPath(IFolderPath folderPath)
        {
            // This key must match the one in GetImportPath, or a saved folder would never be read
            // back.
            SetImportPath(folderPath, "MusicImportFolder");
        }

        protected override IFolderPath GetImportPath()
        {
            return GetImportPath("MusicImportFolder"); 
        }

        protected override MediaSource GetMediaSource()
        {
            return MediaSource.MusicDevice;
        }

        protected override IFolderPath GetDefaultImportPathRoot()
        {
            return SpecialFolders.MyMusic;
        }
    }
}
