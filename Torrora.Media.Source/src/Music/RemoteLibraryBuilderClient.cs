using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Torrora.Common.Utilities;
using CalneVio.Common.Utils;
using Torrora.Media.Music;


namespace Torrora.Media.Source.Music
{
  /// <summary>
  /// Provides a collection of tracks and playlists, backed by calls to a remote build server.
  /// </summary>
  public class RemoteLibraryBuilderClient : DisposableBase, IDisposableReadOnlyLibrarySimple
  {
    #region Members

    /// <summary>
    /// The unique identifier for this library.
    /// </summary>
    private readonly long _id;

    /// <summary>
    /// A dictionary containing all tracks.
    /// </summary>
    private readonly Dictionary<long, IMusicTrack> _allTracks;
    
    /// <summary>
    /// WCF client factory. This client proxy is a temporary object
    /// that needs to be closed after use.
    /// </summary>
    private ChannelFactoryClient<IRemoteLibraryBuilder> _channelFactory;

    /// <summary>
    /// WCF proxy that implements the remote library builder service interface.
    /// </summary>
    private readonly IRemoteLibraryBuilder _builder;

    #endregion

    #region Properties

    /// <summary>
    /// Gets a wrapper around the id returned from the library builder service.
    /// </summary>
    public IntegerLibraryId Id
    {
      // The first track/playlist call will start this IEnumerable, after the playlists/track collections
      // are set, the Id should be available at that point.
      get { return new IntegerLibraryId(_id); }
    }

    /// <summary>
    /// Gets an enumeration of all the playlists.
    /// </summary>
    /// <remarks>Triggers the track collection to populate as well.</remarks>
    public IEnumerable<IMusicPlaylist> Playlists
    {
      // Pages until the server reports none left; playlists resolve tracks through _allTracks, so
      // Tracks must be enumerated first or playlist tracks cannot be found.
      get
      {
        bool noMorePlaylistsAvailable = false;
        while (!noMorePlaylistsAvailable)
        {
          SerializablePlaylist[] results = _builder.GetPlaylists(out noMorePlaylistsAvailable);
          foreach (var playlist in results)
          {
            yield return SerializationHelper.ToMusicPlaylist(playlist, _allTracks);
          }
        }
      }
    }

    /// <summary>
    /// Gets an enumeration of all the tracks.
    /// </summary>
    /// <remarks>Playlist tracks are from this track collection.  Calling this will populate _allTracks.</remarks>
    public IEnumerable<IMusicTrack> Tracks
    {
      // Each page is fetched lazily; enumerating twice re-adds ids to _allTracks and throws on the
      // duplicate key.
      get
      {
        bool noMoreTracksAvailable = false;
        while (!noMoreTracksAvailable)
        {
          SerializableMusicTrack[] results = _builder.GetTracks(out noMoreTracksAvailable);
          foreach (var track in results)
          {
            var musicTrack = SerializationHelper.ToMusicTrack(track);
            // Keyed by the serialized id so playlists can look tracks up later.
            _allTracks.Add(track.Id, musicTrack);
            yield return musicTrack;
          }
        }
      }
    }

    #endregion


    public RemoteLibraryBuilderClient(MediaSource mediaSource)
    {
      _allTracks = new Dictionary<long, IMusicTrack>();

      // Up to 10 attempts: 500 ms waits for the first 5, then 1000 ms, about 7.5 s before giving
      // up.
      const int MAX_RETRIES = 10;
      for (int i = 0; i < MAX_RETRIES; i++)
      {
        try
        {
          // Get WCF channel
          _channelFactory = new ChannelFactoryClient<IRemoteLibraryBuilder>(WcfUriBuilder.GenerateUri("Torrora.RemoteLibraryBuilder").ToString());

          // The result is ignored; a null builder makes Initialize throw NullReferenceException,
          // which is not retried.
          _channelFactory.TryGetChannel(out _builder);

          _id = _builder.Initialize(mediaSource);
          break;
        }
        catch (CommunicationException e)
        {
          // Only the last failure escapes, wrapped as DataSourceUnavailableException.
          if (i == MAX_RETRIES - 1)
          {
            // We've tried MAX_RETRIES number of times
            throw new DataSourceUnavailableException(e);
          }
        }

        // Sleep between maximum attempts
        if (i < MAX_RETRIES / 2)
          System.Threading.Thread.Sleep(500);
        else
          System.Threading.Thread.Sleep(1000);
      }
    }


    #region IReadOnlyLibrarySimple

    public bool IsCached
    {
      // The build server should already have it cached, no need for an extra layer between the service client and build server that caches it as well.
      get { return false; }
    }

    #endregion

    /// <summary>
    /// Only the factory is released; the builder proxy is not closed separately.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (_channelFactory != null)
        {
          _channelFactory.Dispose();
          _channelFactory = null;
        }
      }
      base.Dispose(disposing);
    }
  }

}
