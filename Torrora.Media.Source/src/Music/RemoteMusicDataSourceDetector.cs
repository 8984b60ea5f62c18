/*
 * Supplies the parts of a remote music data source for one media source through the base
 * detector's initialize hooks, then joins them into a RemoteMusicDataSource. The loader, modifier
 * and change detector hooks keep any component already set. The watcher is rebuilt only when it is
 * absent or disposed, and its hook throws DataSourceUnavailableException if no loader exists yet.
 */
using Microsoft.Practices.Prism.Events;
using Torrora.Common.Utilities;
using Torrora.Media.Music;

namespace Torrora.Media.Source.Music
{
	/// <summary>
	/// Provides detection logic for RemoteMusicDataSources.
	/// </summary>
	public class RemoteMusicDataSourceDetector : DataSourceDetector
	{
   
    /// <summary>
    /// Stays zero unless a subclass assigns it; VersionAsInteger returns it unchanged.
    /// </summary>
    protected int _versionAsInteger;

    private MediaSource _mediaSource;
    
		/// <summary>
		/// Initializes a new instance of the <see cref="RemoteMusicDataSourceDetector"/> class.
		/// </summary>
		protected RemoteMusicDataSourceDetector(IEventAggregator eventAggregator, MediaSource mediaSource)
		{
			_eventAggregator = eventAggregator;
      _mediaSource = mediaSource;
      _supportedTypes = new SupportedTypes(typeof(IMusicTrack), typeof(IMusicPlaylist));
    }

    public override int VersionAsInteger
    {
      get { return _versionAsInteger; }
    }

    /// <summary>
    /// Does nothing here, so the library info stays as the base left it unless a subclass fills it.
    /// </summary>
    protected override void InitializeSourceLibraryInfo()
    {
      
    }

    protected override void InitializeLibraryLoader()
    {
      // The loader keeps the library info held at this moment, and reassigning it later does not
      // reach an existing loader.
      _libraryLoader = _libraryLoader ?? new RemoteLibraryDataSourceLoader(_mediaSource, _libraryInfo);
      
    }

    protected override void InitializeLibraryWatcher()
    {
      //Make sure libraryloader has been properly initialized before we attempt to use this initializing logic
      if (_libraryLoader != null)
      {
        //Bulid watcher
        if (_libraryWatcher == null || ((DisposableBase)_libraryWatcher).IsDisposed)
          _libraryWatcher = new RemoteMusicDataSourceWatcher(_eventAggregator, _mediaSource);
      }
      else
      {
          throw new DataSourceUnavailableException();
      }
    }

    protected override void InitializeLibraryModifier()
    {
      _libraryModifier = _libraryModifier ?? new NullMusicLibraryModifier();
    }

    protected override void InitializeLibraryChangeDetector()
    {
      _libraryChangeDetector = _libraryChangeDetector ?? new MusicLibraryChangeDetector();
    }

    protected override DataSource ConstructDataSource(ILibraryChangeDetector changeDetector, ILibraryModifier modifier, IDataSourceLoader loader, IDataSourceChangeWatcher watcher)
    {
      return new RemoteMusicDataSource(_mediaSource, changeDetector, modifier, loader, watcher, _eventAggregator);
    }

   
	}
}
