/*
 * Sets up the paired key and data files for one thumbnail source and hands out sessions over them.
 * The constructor makes sure the folder and both files exist, and GetSession tells each new
 * session whether an earlier session has already been created from this instance.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Source.DesktopThumbnailDb
{
    public class ThumbnailDatabase : IThumbnailDatabase
    {        
        #region Fields

        private readonly IFilePath _keyFilePath;
        private readonly IFilePath _datFilePath;

        private bool _isInitialized;

        #endregion

        #region Constructors
        public ThumbnailDatabase(IFolderPath dbFolderPath, ThumbnailSource thumbsource)
        {
            dbFolderPath.EnsureExists();

            // The name is the source's string form, then ThumbnailDb, then the extension, so the
            // key and data files share one base name and differ only in .key and .dat.
            _keyFilePath = dbFolderPath.Combine<IFilePath>(String.Format("{0}ThumbnailDb{1}{2}", thumbsource, ".", "key"));
            // Create the file if it does not exist
            using (_keyFilePath.OpenFile(FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
            }

            // Create the file if it does not exist
            _datFilePath = dbFolderPath.Combine<IFilePath>(String.Format("{0}ThumbnailDb{1}{2}", thumbsource, ".", "dat"));
            // Opening with OpenOrCreate and disposing at once leaves an empty file if none was
            // there and leaves an existing file's content as it is.
            using (_datFilePath.OpenFile(FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
            }

            _isInitialized = false;
        }

        #endregion

        #region Public method(s)

        #region Method: public IThumbnailDatabaseSession GetSession()
        public IThumbnailDatabaseSession GetSession()
        {
            // The flag is set only after the session is built, so the first call passes false and
            // every later call passes true.
            var session = new ThumbnailDatabaseSession(_keyFilePath, _datFilePath, _isInitialized);

            _isInitialized = true;

            return session;
        }
        #endregion

        #endregion        
    }
}
