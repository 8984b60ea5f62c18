using System.Collections.Generic;
using System.Linq;
using CalneVio.Media.ViewModel;
using Torrora.Media.Device;
using Torrora.Media.Sync.SyncEngine;
using Torrora.Media.Sync.SyncNodes;
using CalneVio.Common.Resources;
using Torrora.Media;
using Torrora.Media.Sync;
using Torrora.Media.Music;

namespace CalneVio.Media.Controllers
{
	/// <summary>
	/// ViewModel controller class for MediaSyncView ViewModel
	/// </summary>
	public class MediaSyncController : ControllerBase
	{
		#region Fields (5)

		/// <summary>
		/// Desktop node stored in a field for convenience.
		/// </summary>
		private readonly DesktopNode _desktopNode;

		/// <summary>
		/// Device node stored in a filed for convenience.
		/// </summary>
		private readonly INode _deviceNode;

		/// <summary>
		/// Local stored reference to the IGallaVia device.
		/// </summary>
		private readonly IGallaViaInfo _device;

		/// <summary>
		/// a reference to the sync engine for easy referencing.
		/// </summary>
		private readonly ISyncEngine _syncEngine;

		#endregion Fields

		#region Constructors (1)

		/// <summary>
		/// Initializes a new instance of the <see cref="MediaSyncController"/> class.
		/// </summary>
		/// <param name="mediaSyncViewModel">The media sync view model.</param>
		/// <param name="pin">The pin.</param>
		public MediaSyncController( MediaSyncViewModel mediaSyncViewModel, uint pin )
			: base( mediaSyncViewModel )
		{
			ViewModel = mediaSyncViewModel;
			// The indexer fails if no device with this pin is registered, so the controller must
			// be built only for a connected device.
			_device = Api.DeviceManager.Devices[ pin ];
			_deviceNode = Api.NodeRegistry.GetDeviceNode( _device );
			_desktopNode = Api.NodeRegistry.Desktop;
			_syncEngine = Api.SyncEngineRegistry.GetSyncEngine( _deviceNode );
			// This is the only handler added in the constructor; Dispose removes it, otherwise the
			// engine keeps this controller alive.
			_syncEngine.SyncRelationshipsUpdated += OnSyncRelationshipsUpdated;
		} //MediaSyncController 

		#endregion Constructors
		#region Properties (1)

		/// <summary>
		/// Gets or sets the view model.
		/// </summary>
		/// <value>The view model.</value>
		public MediaSyncViewModel ViewModel { get; private set; }

		#endregion Properties

		#region Methods (6)

		// Protected Methods (1) 

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="isDisposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose( bool isDisposing )
		{
			// The base is disposed first, but the wrappers are still read afterwards, so the view
			// model collections must stay usable after base disposal.
			base.Dispose( isDisposing );
			if ( !isDisposing )
				return;
			_syncEngine.SyncRelationshipsUpdated -= OnSyncRelationshipsUpdated;

			// Union drops duplicate wrappers, so a wrapper found in two lists is unhooked once.
			// Clearing SyncRelationship drops the reference to the relationship.
			foreach ( SyncDisplayWrapper syncDisplayWrapper in ( ViewModel.MusicSyncDisplayWrappers.Union( ViewModel.PhotoSyncDisplayWrappers.Union( ViewModel.VideoSyncDisplayWrappers.Union( ViewModel.DocSyncDisplayWrappers ) ) ) ) )
			{
				if ( syncDisplayWrapper.SyncRelationship != null )
					syncDisplayWrapper.SyncRelationship.SyncMaskChanged -= OnSyncMaskChanged;
				
				syncDisplayWrapper.SyncRelationship = null;
			}
		} //Dispose
		
		// Private Methods (5) 

		/// <summary>
		/// Handles the SyncRelationshipsUpdated event of the syncEngine
		/// </summary>
		/// <param name="sender">sender parameter</param>
		/// <param name="e">SyncRelationshipsUpdatedEventArgs needed to determing relationship to modify</param>
		private void OnSyncRelationshipsUpdated( object sender, SyncRelationshipsUpdatedEventArgs e )
		{
			// Only the list for the updated media source is rebuilt; sources other than these four
			// are ignored.
			switch ( e.SyncContext.DeviceMediaSource )
			{
				case MediaSource.Music:
					// The old wrappers are cleared without removing their SyncMaskChanged
					// handlers, so stale relationships can still call OnSyncMaskChanged.
					ViewModel.MusicSyncDisplayWrappers.Clear();
					// The result is a lazy iterator, so the mask handlers are attached only as
					// AddRange enumerates it.
					ViewModel.MusicSyncDisplayWrappers.AddRange( GetSyncRelationshipsForMediaType( MediaSource.Music ) );
					// This runs after the list is filled, so the view model sees the complete set.
					ViewModel.SyncRelationshipsLoaded( MediaSource.Music );
					break;
				case MediaSource.Photo:
					ViewModel.PhotoSyncDisplayWrappers.Clear();
					ViewModel.PhotoSyncDisplayWrappers.AddRange( GetSyncRelationshipsForMediaType( MediaSource.Photo ) );
					ViewModel.SyncRelationshipsLoaded( MediaSource.Photo );
					break;
				case MediaSource.Video:
					ViewModel.VideoSyncDisplayWrappers.Clear();
					ViewModel.VideoSyncDisplayWrappers.AddRange( GetSyncRelationshipsForMediaType( MediaSource.Video ) );
					ViewModel.SyncRelationshipsLoaded( MediaSource.Video );
					break;
				case MediaSource.Document:
					ViewModel.DocSyncDisplayWrappers.Clear();
					ViewModel.DocSyncDisplayWrappers.AddRange( GetSyncRelationshipsForMediaType( MediaSource.Document ) );
					ViewModel.SyncRelationshipsLoaded( MediaSource.Document );
					break;
			}
		} //OnSyncRelationshipsUpdated

		/// <summary>
		/// Gets the sync rels for the given media type.   Media types supported are MediaSource.Music, MediaSource.Photo, MediaSource.Video and MediaSource.Document.
		/// </summary>
		/// <param name="mediaSource">Type of the media.</param>
		/// <returns>SyncDisplayWrapper collection.</returns>
		private IEnumerable< SyncDisplayWrapper > GetSyncRelationshipsForMediaType( MediaSource mediaSource )
		{
			var wrappers = new List< SyncRelationshipWrapper >();
			// The list is copied in full before looping, so changes made by the engine during the
			// yields don't affect this pass.
			wrappers.AddRange( _syncEngine.GetAllSyncRelationships( _desktopNode.GetAssociatedMediaSource( mediaSource ) ) );

			foreach ( SyncRelationshipWrapper syncRelationship in wrappers )
			{
				// Only tagged relationships that aren't blacklisted are shown; a blacklisted one
				// gets no wrapper and no mask handler.
				if ( syncRelationship.IsTagged && !syncRelationship.IsBlacklisted )
				{
					var desktopMediaCollection = syncRelationship.SyncRelationship.DesktopMediaItem as IMediaItemProvider;
					var deviceMediaCollection = syncRelationship.SyncRelationship.DeviceMediaItem as IMediaItemProvider;
					if ( mediaSource == MediaSource.Music )
					{
						// A music row needs both collections, since it shows both names. Folder
						// rows below need only one side.
						if ( desktopMediaCollection != null && deviceMediaCollection != null )
						{
							var wrapper = new SyncDisplayWrapper();
							UpdateMusicSyncWrapper( wrapper, syncRelationship.SyncRelationship, desktopMediaCollection.Name, deviceMediaCollection.Name, GetMusicCollectionType( desktopMediaCollection ), _desktopNode.GetAssociatedMediaSource( mediaSource ) );
							// The handler must be attached to the relationship stored in the
							// wrapper, so that Dispose and the blacklist branch can detach it.
							wrapper.SyncRelationship.SyncMaskChanged += OnSyncMaskChanged;
							yield return wrapper;
						}
					}
					else
					{
						if ( desktopMediaCollection != null || deviceMediaCollection != null )
						{
							var wrapper = new SyncDisplayWrapper();
							UpdateFolderWrapper( wrapper, syncRelationship.SyncRelationship, _desktopNode.GetAssociatedMediaSource( mediaSource ) );
							wrapper.SyncRelationship.SyncMaskChanged += OnSyncMaskChanged;
							yield return wrapper;
						}
					}
				}
			}
		} //GetSyncRelationshipsForMediaType

		/// <summary>
		/// handle syncmask change method.   removes the relationship or updates notification
		/// </summary>
		/// <param name="sender">source object</param>
		/// <param name="e">EventArgs params</param>
		private void OnSyncMaskChanged( object sender, System.EventArgs e )
		{
			var relationship = sender as SyncRelationship;
			if ( relationship == null )
				return;

			// A relationship that becomes blacklisted stops being tracked and its wrapper is
			// removed from all four lists, since the sender's media type isn't known here.
			if ( SyncMaskHelper.IsBlacklisted( relationship ) )
			{
				relationship.SyncMaskChanged -= OnSyncMaskChanged;
				// The removal is done by Equals on the relationship, so every wrapper for it is
				// dropped, even duplicates.
				ViewModel.MusicSyncDisplayWrappers.RemoveWhere( x => x.SyncRelationship.Equals( relationship ) );
				ViewModel.PhotoSyncDisplayWrappers.RemoveWhere( x => x.SyncRelationship.Equals( relationship ) );
				ViewModel.VideoSyncDisplayWrappers.RemoveWhere( x => x.SyncRelationship.Equals( relationship ) );
				ViewModel.DocSyncDisplayWrappers.RemoveWhere(x => x.SyncRelationship.Equals(relationship));
			}
			else if ( !SyncMaskHelper.IsBlacklisted( relationship ) )
			{
				var syncDisplayWrapper = ViewModel.MusicSyncDisplayWrappers.FirstOrDefault( x => x.SyncRelationship.Equals( relationship ) );
				if ( syncDisplayWrapper != null )
				{
					var desktopMediaCollection = relationship.DesktopMediaItem as IMediaItemProvider;
					var deviceMediaCollection = relationship.DeviceMediaItem as IMediaItemProvider;
					if ( desktopMediaCollection != null && deviceMediaCollection != null )
					{
						UpdateMusicSyncWrapper( syncDisplayWrapper, relationship, desktopMediaCollection.Name, deviceMediaCollection.Name, GetMusicCollectionType( desktopMediaCollection ), syncDisplayWrapper.MediaSource );
					}
				}

				// A relationship can match in the music list and again here; both updates run.
				syncDisplayWrapper = ViewModel.PhotoSyncDisplayWrappers.Union(ViewModel.VideoSyncDisplayWrappers.Union(ViewModel.DocSyncDisplayWrappers)).FirstOrDefault(x => x.SyncRelationship.Equals(relationship));
				if (syncDisplayWrapper != null)
				{
					UpdateFolderWrapper(syncDisplayWrapper, relationship, syncDisplayWrapper.MediaSource);
				}
			}
		} //OnSyncMaskChanged

		/// <summary>
		/// Updates the folder wrapper.
		/// </summary>
		/// <param name="wrapper">The wrapper.</param>
		/// <param name="relationship">The relationship.</param>
		/// <param name="mediaSource">The mediaSource.</param>
		private void UpdateFolderWrapper( SyncDisplayWrapper wrapper, ISyncRelationship relationship, MediaSource mediaSource )
		{
			wrapper.SyncRelationship = relationship;
			// A missing path shows as an empty string instead of null, so the bound text stays
			// valid.
			wrapper.DesktopSideItem = relationship.DesktopPath != null ? relationship.DesktopPath.NativePath : string.Empty;
			wrapper.DeviceSideItem = relationship.DevicePath != null ? relationship.DevicePath.NativePath : string.Empty;
			wrapper.MediaSource = mediaSource;
		} //UpdateFolderWrapper

		/// <summary>
		/// Updates the music sync wrapper.
		/// </summary>
		/// <param name="syncDisplayWrapper">The sync display wrapper.</param>
		/// <param name="relationship">The relationship.</param>
		/// <param name="desktopCollectionName">Name of the desktop collection.</param>
		/// <param name="deviceCollectionName">Name of the device collection.</param>
		/// <param name="collectionType">Type of the collection.</param>
		/// <param name="mediaSource">The source for the notification (Device or Desktop).</param>
		private void UpdateMusicSyncWrapper( SyncDisplayWrapper syncDisplayWrapper, ISyncRelationship relationship, string desktopCollectionName, string deviceCollectionName, string collectionType, MediaSource mediaSource )
		{
			syncDisplayWrapper.SyncRelationship = relationship;
			syncDisplayWrapper.DesktopSideItem = desktopCollectionName;
			syncDisplayWrapper.DeviceSideItem = deviceCollectionName;
			syncDisplayWrapper.ItemType = collectionType;
			syncDisplayWrapper.MediaSource = mediaSource;
		} //UpdateMusicSyncWrapper

		/// <summary>
		/// Gets the type of the music collection.
		/// </summary>
		/// <param name="desktopMediaCollection">The device media collection.</param>
		/// <returns>The localized name of the collection type.</returns>
		private string GetMusicCollectionType( IMediaItemProvider desktopMediaCollection )
		{
			// The order of these checks matters if one collection has several of these interfaces;
			// the first match sets the label.
			var topmusicList = desktopMediaCollection as ITopLevelMusicList;
			if ( topmusicList != null )
			{
				return Language.___Category;
			}

			var playlist = desktopMediaCollection as IMusicPlaylist;
			if ( playlist != null )
			{
				return Language.___Playlist;
			}

			var album = desktopMediaCollection as IMusicAlbum;
			if ( album != null )
			{
				return Language.___Album;
			}

			var genre = desktopMediaCollection as IMusicGenre;
			if ( genre != null )
			{
				return Language.___Genre;
			}

			var artist = desktopMediaCollection as IMusicArtist;
			if ( artist != null )
			{
				return Language.___Artist;
			}

			// An unrecognised collection type gets an empty label, not an error.
			return string.Empty;
		} //GetMusicCollectionType

		#endregion Methods
		#region Methods (1) 

		// Public Methods (1) 

		/// <summary>
		/// Removes the sync relationship.
		/// </summary>
		/// <param name="syncRelationship">The sync relationship.</param>
		public void RemoveSyncRelationship( SyncRelationship syncRelationship )
		{
			// Removal is done by blacklisting; OnSyncMaskChanged then takes the wrapper out of the
			// view model lists.
			_syncEngine.SetUserBlacklisting( syncRelationship );
		} //RemoveSyncRelationship

		#endregion Methods
	}
}
