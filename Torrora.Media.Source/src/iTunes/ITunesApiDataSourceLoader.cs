/*
 * Loads an iTunes library by handing the work to an ITunesHelper that the constructor builds from
 * the given local id resolver. If building the helper throws a COMException, the loader is still
 * constructed, but LoadLibrary then throws DataSourceLoadFailureException instead of calling the
 * helper.
 */
using System;
using System.Runtime.InteropServices;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Services.Tasks;
using Torrora.Media.Music;

namespace Torrora.Media.Source.iTunes
{
    /// <summary>
    /// Provides a data source for itunes data
    /// </summary>
    public class ITunesApiDataSourceLoader : DisposableBase, IDataSourceLoader
    {
        private readonly ITunesHelper _iTunesHelper;

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="localIdResolver"></param>
        public ITunesApiDataSourceLoader(IIdResolver<IntegerTrackLocalId, IMusicTrack> localIdResolver)
        {
            try
            {
                this._iTunesHelper = new ITunesHelper(localIdResolver);
            }
            catch (COMException)
            {
            }

        }

        #region IDataSourceLoader Members

        public IMediaItemProvider LoadLibrary(ICancelable task)
        {
            // The helper is null only when its construction failed with a COMException.
            if (this._iTunesHelper == null)
            {
                throw new DataSourceLoadFailureException();
            }
            return this._iTunesHelper.GetLibrary();
        }

        public LibraryInfo GetLibraryInfo()
        {
            throw new Exception("Method not implemented");
        }

        public event EventHandler<LibraryLoadProgressEventArgs> LibraryLoadProgressUpdate;

        public IFilePath DataSourceLocation
        {
            get 
            {
                return null;
            }
        }

        #endregion
    }
}
