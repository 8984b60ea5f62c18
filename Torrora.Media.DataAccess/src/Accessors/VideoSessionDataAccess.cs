/*
 * Supplies the default folders for the videos media session: My Videos first, then each folder of
 * the Windows "Videos" library where libraries are supported. The library is loaded read-only and
 * released by the using block.
 */
using System.Collections.Generic;
using Microsoft.WindowsAPICodePack.Shell;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;

namespace Torrora.Media.DataAccess.Accessors
{
    public sealed class VideoSessionDataAccess : MediaSessionDataAccess
    {
        public VideoSessionDataAccess(IDataAccessApi<MediaSessionInfo> storage)
            : base(storage, LibraryIdentifier.Videos)
        {
        }

        #region Overrides of ExplorableMediaDataAccess

        /// <summary>
        /// As an iterator this runs lazily, so the library is opened only when a caller enumerates
        /// past My Videos.
        /// </summary>
        protected override IEnumerable<IFolderPath> DefaultFolders
        {
            get
            {
                yield return SpecialFolders.MyVideos;

                if (!WindowsLibraries.IsPlatformSupported)
                    yield break;

                using (var library = ShellLibrary.Load("Videos", true))
                {
                    foreach (var shellFolder in library)
                    {
                        yield return WindowsLibraries.GetFolderPath(shellFolder);
                    }
                }
            }
        }

        #endregion
    }
}
