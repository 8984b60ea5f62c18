/*
 * Shared enums and the main service contract for media sync. The enums cover service and
 * controller states, refresh failure reasons, library load status, media sharing options, music
 * selection flags and selection change outcomes. ISyncService raises refresh, load, selection and
 * sync events, manages selection, and runs or cancels syncs. Several enums give second names to
 * earlier members, and those names compare equal.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Utilities.Attributes;
using CalneVio.Common.Resources;
using CalneVio.Services.Tasks;
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Device;
using Torrora.Media.Source;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Transport;

namespace Torrora.Media.Sync
{
  /// <summary>
  /// Stopped is 0 and so the default; None comes last with value 3.
  /// </summary>
  public enum SyncServiceState
  {
    Stopped,
    Starting,
    Started,
      None
  }

  /// <summary>
  /// Implicit values run from ContentStore 0 to ImportPathError 6.
  /// </summary>
  public enum ServiceRefreshFailedReason
  {
    ContentStore,
    UnexpectedError,
    UnexpectedSourceError,
    NoEmmcOrSdcard,
    None,
    Disconnected,
    ImportPathError,
    // Names the media module (CalneVio.Media) uses.
    ContentStoreReinit = ContentStore, DatabaseUnavailable = ContentStore, MissingContentStoreFolders = NoEmmcOrSdcard,
    /// <summary>
    /// Each alias equals an earlier member, so a switch cannot list both as cases, and ToString may
    /// print either name.
    /// </summary>
    AllStoragesUnavailable = NoEmmcOrSdcard, ImportFolderUnavailable = ImportPathError, ProviderError = UnexpectedSourceError,
    ServiceError = UnexpectedError, ComServerError = UnexpectedError, DestinationIsNotReady = Disconnected,
    /// <summary>
    /// Without explicit values these would follow DestinationIsNotReady (5) and start at 6,
    /// clashing with ImportPathError.
    /// </summary>
    LibraryNotFound = 7, ContentNotSelected = 8, TimedOut = 9, AlbumArtServiceError = 10,
  }

  public enum LibraryLoadStatus
  {
    Start,
    Complete,
    LoadTrack,
    Cancelled,
    Failed
  }

  /// <summary>
  /// Values are explicit and not consecutive, so casting another int gives an undefined member.
  /// </summary>
  public enum MediaSharingContentType
  {
    All = 65,
    Music = 77,
    Pictures = 80,
    Video = 86
  }

  public enum MediaSharingPolicy
  {
    NotSpecified,
    Allowed,
    Blocked
  }

  public enum MediaSharingSecurityMode
  {
    AllowAll,
    WhitelistOnly
  }

  /// <summary>
  /// Flags enum: Collections | Tracks gives 3.
  /// </summary>
  [Flags]
  public enum MusicSelectionMode
  {
    /// <summary>
    /// Each attribute links a member to a resource key in Language.
    /// </summary>
    [LocalizedResourceDescription( "___DontSyncMusic", typeof( Language ) )]
    None = 0,
    [LocalizedResourceDescription( "___SyncCollections", typeof( Language ) )]
    Collections = 1,
    [LocalizedResourceDescription( "___SyncIndividualTracks", typeof( Language ) )]
    Tracks = 2,
    [LocalizedResourceDescription( "___SyncAllMusic", typeof( Language ) )]
    Everything = 4,
    // Names the media module (CalneVio.Media) uses.
    Off = None, Songs = Tracks, All = Everything, AllContent = Everything, BrowseMusicCollections = Collections,
    /// <summary>
    /// InvalidSelection is -1, with every bit set, so a bitwise test of it against any flag
    /// succeeds. SmartPlaylists and RandomSongs have no attribute.
    /// </summary>
    BrowseAllMusic = Everything, InvalidSelection = -1, SmartPlaylists = 8, RandomSongs = 16
  }

  /// <summary>
  /// Normal is 0. Without its explicit 5, None would follow UpToDate (2) and take 3, equal to
  /// Overflow.
  /// </summary>
  public enum SelectionChangedStatus
  {
    Normal,
    Disabled,
    UiHandled,
    Overflow,
    DeviceProblem,
    // Names the media module (CalneVio.Media) uses: a change the UI already made itself.
    Item = UiHandled, NoChanges = UiHandled, UpToDate = UiHandled, None = 5
  }

  public interface ISyncService : ISyncResultProvider
  {
    event EventHandler<MemoryInformationEventArgs> MemoryInformationChanged;
    event EventHandler SourceRefreshStarting;
    event EventHandler DestinationRefreshStarting;
    event EventHandler<MediaSourceEventArgs> RefreshComplete;
    event EventHandler<MediaSourceEventArgs> AfterRefreshComplete;
    event EventHandler SourceReady;
    event EventHandler MediaDeleteCompleted;
    event EventHandler<SelectionChangedEventArgs> SelectionChanged;
    event EventHandler<ServiceRefreshFailedEventArgs> RefreshFailed;
    event EventHandler SyncStarted;
    event EventHandler<FileSyncStatusEventArgs> SyncProgress;
    event EventHandler DestinationIsNotReady;
    event EventHandler<MediaSourceEventArgs> DataSourceLoadFailed;
    event EventHandler<MediaSourceEventArgs> DataSourceLoadComplete;
    event EventHandler DataSourceLoadStarting;

    void DeleteManagedMedia( IGallaViaDriveInfo drive );

    bool IsEnabled { get; }
    void EnableAndStartUp();

    bool IsImportService { get; }
    MediaSource MediaSource { get; }

    IDictionary<MediaSource, IDataSourceDetector> DataSourceDetectors { get; }

    bool HasItemsForSync { get; }

    IEnumerable<T> GetSelectedMediaItems<T>() where T : class, IMediaItem;
    IEnumerable<T> GetDeselectedMediaItems<T>() where T : class, IMediaItem;
    IEnumerable<T> GetSubSetSelectedMediaItems<T>(HashSet<T> matches) where T : class, IMediaItem;

    bool WarnIfNothingToSync { get; set; }

    bool IsReadyForAutoSync { get; }

    ServiceRefreshFailedReason ServiceRefreshFailureReason { get;  }

    SyncResult ExecuteSync( SyncInfo syncInfo );
    void CancelSync( SyncCanceledReason reason );

    bool RefreshSourceProvider( DataSource dataSource, SupportedTypes supportedTypes );
    void RefreshDestinationProvider();
    void StartUp();

    bool IsItemOnDestination( IMediaItem mediaItem );
    bool IsItemSelected( IMediaItem mediaItem );

    void Dispose();

    int GetChangedMediaItemCount( bool returnAfterOne );
    Task GetSyncTask( string serviceName, SyncInfo info );
    Task GetSyncTask( string serviceName );
    MultiSyncTaskGroup GetMultiSyncTaskGroup();

    void SelectItem( IMediaItem item, bool suppressEvents );
    void SelectItems( IEnumerable<IMediaItem> items, bool suppressEvents );
    /// <summary>
    /// Unlike its neighbours, the single-item deselect takes uiHandled rather than suppressEvents.
    /// </summary>
    void DeselectItem( IMediaItem item, bool uiHandled );
    void DeselectItems( IEnumerable<IMediaItem> items, bool suppressEvents );
    void ClearTouchedItems();

    void Refresh();

    DataSource ActiveDataSource { get; }
  }

  /// <summary>
  /// Tells which of the two sides is ready; None is 0 and the default.
  /// </summary>
  public enum SyncControllerState
  {
    None,
    OnlySourceReady,
    OnlyDestinationReady,
    DestinationAndSourceReady
  }
}
