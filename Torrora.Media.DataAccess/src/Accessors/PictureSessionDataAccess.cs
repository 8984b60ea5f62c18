/*
 * Supplies the default folders for the pictures media session: My Pictures first, then each folder
 * of the Windows "Pictures" library where Windows libraries are supported.
 */
using System.Collections.Generic;
using Microsoft.WindowsAPICodePack.Shell;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;

namespace Torrora.Media.DataAccess.Accessors
{
    public sealed class PictureSessionDataAccess : MediaSessionDataAccess
    {
        public PictureSessionDataAccess(IDataAccessApi<MediaSessionInfo> storage)
            : base(storage, LibraryIdentifier.Pictures)
        {
        }

        #region Overrides of ExplorableMediaDataAccess
        
        /// <summary>
        /// As an iterator this runs lazily, so the library is opened only once a caller enumerates
        /// past My Pictures. The using block releases the library when the loop ends or enumeration
        /// stops early.
        /// </summary>
        protected override IEnumerable<IFolderPath> DefaultFolders
        {
            get
            {
                yield return SpecialFolders.MyPictures;
            
                // Without library support the sequence holds My Pictures alone.
                if (!WindowsLibraries.IsPlatformSupported)
                    yield break;

                using (var library = ShellLibrary.Load("Pictures", true))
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
