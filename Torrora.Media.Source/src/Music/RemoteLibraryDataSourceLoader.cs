using System;
using System.Threading;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Media.Music;

namespace Torrora.Media.Source.Music
{
	/// <summary>
  /// This class will request remote database(s) from a source, create IMediaItems from the result of this request,
  /// and returns them as a populated MusicLibrary.
  /// </summary>
  
public class RemoteLibraryDataSourceLoader : DisposableBase, IMusicDataSourceLoader
  {
    private readonly MediaSource _mediaSource;
    private readonly LibraryInfo _libraryInfo;

    /// <summary>
    /// The library info is kept as given and returned unchanged by GetLibraryInfo.
    /// </summary>
    public RemoteLibraryDataSourceLoader(MediaSource mediaSource, LibraryInfo libraryInfo)
    {
      //Set our media source
      _mediaSource = mediaSource;

      //Set our library info
      _libraryInfo = libraryInfo;
    }

    /// <summary>
    /// LoadLibrary method will synchronously load the actual music library, returning a MusicLibrary
    /// object that is the entire library as described by the databases
    /// </summary>
    /// <param name="cancellationToken">A cancellation token used to cancel the load</param>
    /// <param name="thumbnailLoaderClient">Not used</param>
    /// <returns>IMediaItemProvider (in this case a music library)</returns>
    public IMediaItemProvider LoadLibrary(CancellationToken cancellationToken, IThumbnailLoaderClient thumbnailLoaderClient)
    {
      //Raise a progress event to signal that we are now beginning to construct items
      Eventer.Raise(this, LibraryLoadProgressUpdate, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Start));

      MusicLibrary library;
      // A new builder client is created per load and disposed once the library is built, closing
      // its channel.
      using (IDisposableReadOnlyLibrarySimple libraryBuilder = GetLibraryBuilder())
      {
        // GetLibrary consumes the builder lazily, so construction errors from the client surface
        // here before Complete is raised.
        library = MusicLibrary.GetLibrary(libraryBuilder, cancellationToken);
      }

      // Complete is not raised if loading throws.
      Eventer.Raise(this, LibraryLoadProgressUpdate, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Complete));
      return library;
    }

    /// <summary>
    /// The data source loader's task-driven load: the load above, cancelled when the task is.
    /// </summary>
    public IMediaItemProvider LoadLibrary(CalneVio.Services.Tasks.ICancelable task)
    {
      return LoadLibrary(task.ToCancellationToken(), null);
    }

    /// <summary>
    /// Gets info about the library
    /// </summary>
    /// <returns>Info about the library</returns>
    public LibraryInfo GetLibraryInfo()
    {
      return _libraryInfo;
    }

    #region "Event Declaration"
    /// <summary>
    /// LibraryLoadProgressUpdate event is the way in which the exterior gets notified that the library construction process has updated with new information
    /// </summary>
    public event EventHandler<LibraryLoadProgressEventArgs> LibraryLoadProgressUpdate;

    #endregion


		/// <summary>
		/// Not applicable to remote libraries; always null
		/// </summary>
		public IFilePath DataSourceLocation { get { return null; } }


    /// <summary>
    /// Each call opens a new connection, retrying for several seconds; callers own disposal.
    /// </summary>
    public IDisposableReadOnlyLibrarySimple GetLibraryBuilder()
    {
      return new RemoteLibraryBuilderClient(_mediaSource);
    }
  }
}
