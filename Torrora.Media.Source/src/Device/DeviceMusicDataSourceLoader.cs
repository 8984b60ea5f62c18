/*
 * Builds a device music library from JSON metadata that the device's metadata service returns, and
 * sets up a per-device thumbnail cache for it. Initialize creates the library and, on its first
 * call only, the thumbnail resource. LoadLibraryFromMetaData then fills the library in three
 * passes: tracks, playlists, then playlist membership. Each pass reads the SD card source first
 * while it is still enabled, then internal storage. The two dictionaries map JSON ids to library
 * ids and are shared between passes, so membership can only be resolved after tracks and playlists
 * are loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common.Constants;
using CalneVio.Services.Device;
using CalneVio.Services.Device.HttpControlChannel;
using CalneVio.Services.Device.Interfaces;
using Torrora.Media.Device;
using Torrora.Media.Format.JSON;
using Torrora.Media.Music;
using Torrora.Media.Source.DesktopThumbnailDb;
using ConstantFileExtensions = Torrora.Application.Utilities.Constants.ConstantFileExtensions;

namespace Torrora.Media.Source.Device
{
	public class DeviceMusicDataSourceLoader : DeviceDataSourceLoader
	{
		private delegate bool AddToLibraryDelegate(
			DeviceMusicLibrary library,
			MetadataSource metadataSource,
			bool raiseLibraryChangeEvents,
			CancellationToken cancellationToken);

		/// <summary>
		/// Maps a JSON playlist id to the id of the playlist built from it; AddPlaylistsToLibrary
		/// fills it and AddTracksToPlaylists reads it.
		/// </summary>
		private readonly Dictionary<long, IntegerPlaylistId> _jsonPlaylistIdToFilePathIds =
			new Dictionary<long, IntegerPlaylistId>();

		/// <summary>
		/// Maps a JSON track id to the id of the track built from it; AddTracksToLibrary fills it
		/// so that playlist entries, which refer to JSON ids, can be resolved later.
		/// </summary>
		private readonly Dictionary<long, IntegerTrackId> _jsonTrackIdsToFilePathIds =
			new Dictionary<long, IntegerTrackId>();

		public DeviceMusicDataSourceLoader(IGallaViaInfo device)
			: base(device)
		{
		}

		public override IMediaLibrary Initialize(IThumbnailLoaderClient thumbnailLoaderClient)
		{
			IMediaLibrary library = CreateNewLibrary();

			// initialize thumbnail cache
			if (_thumbnailResource == null)
			{
				// Thumbnails are cached per device, in a folder named after the device's Pin under
				// LocalApplicationData\ThumbnailCache.
				IFolderPath thumbCacheFolderPath = ConstantFolders.LocalApplicationData.Combine("ThumbnailCache");
				ThumbnailDatabase thumbnailDb =
					new ThumbnailDatabase(thumbCacheFolderPath.Combine(_device.Pin.ToString()), ThumbnailSource.Music);

				// initialize thumb loading
				_thumbnailResource = new DeviceMusicLibraryThumbnailResource(
					thumbnailLoaderClient,
					thumbnailDb,
					_device.ThumbnailService,
					library);
			}

			return library;
		}

		protected override IMediaLibrary CreateNewLibrary()
		{
			return new DeviceMusicLibrary(new IntegerLibraryId(112358));
		}

		protected override void LoadLibraryFromMetaData(
			IMediaLibrary mediaLibrary,
			CancellationToken cancellationToken,
			bool raiseLibraryChangeEvents)
		{
			MetadataSource sourcesToLoad = GetSourcesToLoad();
			var library = (DeviceMusicLibrary)mediaLibrary;

			// Both maps are cleared on every load, so ids from an earlier load cannot resolve now
			// and Dictionary.Add does not throw when the same JSON ids come back.
			_jsonPlaylistIdToFilePathIds.Clear();
			_jsonTrackIdsToFilePathIds.Clear();

			// Order matters: AddTracksToPlaylists looks up both maps, so it must run after the
			// other two passes.
			var loadLibraryDelegates = new List<AddToLibraryDelegate>
									   {
										   AddTracksToLibrary, AddPlaylistsToLibrary, AddTracksToPlaylists
									   };

			// The lambda captures sourcesToLoad and passes it by ref, so once one pass turns the
			// SD card off, the later passes skip it too. For example, with a card present the
			// value starts as InternalStorage|Media; if track metadata from Media comes back null,
			// Media is cleared and playlists load only from internal storage.
			loadLibraryDelegates.ForEach(
				(d) => InvokeAddToLibrary(d, ref sourcesToLoad, library, cancellationToken, raiseLibraryChangeEvents));

			if (raiseLibraryChangeEvents)
			{
				// Tracks were already announced through _itemsNotifier while loading, so only the
				// playlists are raised here, with an empty item list.
				RaiseItemsAdded(ReadOnlyList<IDiscreteMediaItem>.Empty, GetPlaylists(library), false);
			}

			// prime music thumbnail fetcher with album list to make sure thumb views are populated
			PrimeDeviceThumbnailFetcher(library);
		}

		private MetadataSource GetSourcesToLoad()
		{
			// Internal storage is always read; the SD card is added as a flag only when the device
			// reports one.
			MetadataSource sourcesToLoad = MetadataSource.InternalStorage;

			if (_device.IsSdCardPresent)
			{
				sourcesToLoad |= MetadataSource.Media;
			}

			return sourcesToLoad;
		}

		private void InvokeAddToLibrary(AddToLibraryDelegate addFromMetaData,
										ref MetadataSource sourcesToLoad,
										DeviceMusicLibrary library,
										CancellationToken cancellationToken,
										bool raiseLibraryChangeEvents)
		{
			// The SD card source is tried first; a false result means its reader was null, and the
			// Media flag is removed from the caller's value.
			if ((sourcesToLoad & MetadataSource.Media) == MetadataSource.Media)
			{
				if (!addFromMetaData(library, MetadataSource.Media, raiseLibraryChangeEvents,
										cancellationToken))
				{
					LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG,
													 "Turning off load music library from SdCard");
					sourcesToLoad &= ~MetadataSource.Media;
				}
				// Cancellation is checked after each source, so a cancelled load stops before it
				// starts the next one.
				cancellationToken.ThrowIfCancellationRequested();
			}
			if ((sourcesToLoad & MetadataSource.InternalStorage) == MetadataSource.InternalStorage)
			{
				// The return value is ignored here, because a false result only ever comes from
				// the Media source.
				addFromMetaData(library, MetadataSource.InternalStorage, raiseLibraryChangeEvents,
								cancellationToken);
				cancellationToken.ThrowIfCancellationRequested();
			}
		}

		private bool AddTracksToLibrary(DeviceMusicLibrary library, MetadataSource metadataSource,
										bool raiseLibraryChangeEvents, CancellationToken cancellationToken)
		{
			using (MetadataResultReader reader = _device.MetaDataService.GetTrackMetadata(metadataSource))
			{
				// Only a missing SD card reader counts as failure; a null reader for internal
				// storage does not return false.
				if ((reader == null) && (metadataSource == MetadataSource.Media))
				{
					return false;
				}
				var jsonMediaReader = new JsonMediaReader<JsonTrack>();
				IFolderPath unifiedFolder = _device.UnifiedFolderPath;

				foreach (JsonTrack jsonTrack in jsonMediaReader.ReadList(reader))
				{
					cancellationToken.ThrowIfCancellationRequested();

					// Entries whose extension is not in the supported music list are skipped, and
					// the match ignores case, so an entry with "MP3" passes if the list holds
					// "mp3".
					if (ConstantFileExtensions.SupportedMusicExtensions.Contains(jsonTrack.FileExtension,
																				 StringComparer.
																					  InvariantCultureIgnoreCase))
					{
						var track = DeviceMusicTrack.BuildDeviceMusicTrackFromJson(jsonTrack, unifiedFolder,
																				   metadataSource);
						// Dictionary.Add throws if a JSON track id repeats within one load, across
						// both sources.
						_jsonTrackIdsToFilePathIds.Add(jsonTrack.Id, track.Id);

						library.AddTrack(track);
						if (raiseLibraryChangeEvents)
						{
							_itemsNotifier.Add(track, null, null);
						}
					}
				}
				// Buffered notifications are flushed once per source, after the whole list has
				// been read.
				if (raiseLibraryChangeEvents)
				{
					_itemsNotifier.Flush();
				}
			}

			return true;
		}

		private bool AddPlaylistsToLibrary(DeviceMusicLibrary library, MetadataSource metadataSource,
										   bool raiseLibraryChangeEvents,
										   CancellationToken cancellationToken)
		{
			using (MetadataResultReader reader = _device.MetaDataService.GetPlaylistMetadata(metadataSource))
			{
				if ((reader == null) && (metadataSource == MetadataSource.Media))
				{
					return false;
				}
				var jsonMediaReader = new JsonMediaReader<JsonPlaylist>();
				IFolderPath unifiedFolder = _device.UnifiedFolderPath;

				foreach (JsonPlaylist jsonPlaylist in jsonMediaReader.ReadList(reader))
				{
					cancellationToken.ThrowIfCancellationRequested();
					try
					{
						MusicPlaylist playlist = DeviceMusicPlaylist.BuildDeviceMusicPlaylistFromJson(jsonPlaylist,
							unifiedFolder,
							metadataSource);

						// Only playlists built without error get a mapping, so entries for a
						// skipped playlist find no id in AddTracksToPlaylists and are dropped.
						_jsonPlaylistIdToFilePathIds.Add(jsonPlaylist.PlaylistId, playlist.Id);

						library.AddPlaylist(playlist);
					}
					catch (InvalidCharacterInPathException)
					{
						// not all json playlists have valid metadata. If we find an invalid character for this filename, ignore it.
					}
				}
			}
			return true;
		}

		private bool AddTracksToPlaylists(DeviceMusicLibrary library, MetadataSource metadataSource,
										  bool raiseLibraryChangeEvents,
										  CancellationToken cancellationToken)
		{
			// Sorted playlist-track metadata is requested only for GallaVia10 form factor
			// devices.
			bool forceSort = (_device.AssociatedDevice.FormFactor == DeviceFormFactor.GallaVia10);
			using (MetadataResultReader reader = _device.MetaDataService.GetPlaylistTrackMetadata(metadataSource, forceSort))
			{
				if ((reader == null) && (metadataSource == MetadataSource.Media))
				{
					return false;
				}
				var jsonMediaReader = new JsonMediaReader<JsonPlaylistTrack>();

				foreach (JsonPlaylistTrack playlistTrack in jsonMediaReader.ReadList(reader))
				{
					cancellationToken.ThrowIfCancellationRequested();

					MusicTrack track = null;
					IntegerTrackId trackId;

					// A track resolves only if AddTracksToLibrary mapped its JSON id and the
					// library returns a MusicTrack for that id; otherwise the entry is logged and
					// skipped.
					if (_jsonTrackIdsToFilePathIds.TryGetValue(playlistTrack.TrackId, out trackId))
					{
						track = library[trackId] as MusicTrack;
					}

					if (track == null)
					{
						LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_DATASOURCE_LOAD_INFO, "Failed to Resolve Playlist Track:",
														 " Playlist Id: ", playlistTrack.PlaylistId.ToString(), " Track Id: ",
														 playlistTrack.TrackId.ToString());
						continue;
					}

					IntegerPlaylistId playlistId;
					// Entries for unmapped playlists, or for playlists that are not a
					// MusicPlaylist, are skipped without logging.
					if (!_jsonPlaylistIdToFilePathIds.TryGetValue(playlistTrack.PlaylistId, out playlistId))
					{
						continue;
					}

					var playlist = library[playlistId] as MusicPlaylist;
					if (playlist == null)
					{
						continue;
					}
					playlist.AddTrack(track, true);
				}
			}
			return true;
		}

		private IEnumerable<IMediaItemProvider> GetPlaylists(IMusicLibrary library)
		{
			// Playlists whose id equals IntegerPlaylistId(0) are left out of the playlists raised
			// after a load.
			return from playlist in library.GetMediaItems<IMusicPlaylist>()
				   where playlist.Id != new IntegerPlaylistId(0)
				   select playlist;
		}

		/// <summary>
		/// This will cause the ThumbnailFetcher to wake up and verify thumbnails for the library
		/// </summary>
		private void PrimeDeviceThumbnailFetcher(DeviceMusicLibrary library)
		{
			// Initialize must have run first, since _thumbnailResource is only set there.
			var fetcher = (DeviceThumbnailFetcher<IMusicAlbum>)_thumbnailResource.ThumbnailFetcher;
			// the object graphs don't contain any Grouping classes, this should result in deferred execution
			fetcher.Prime(library.GetMediaItems<IMusicAlbum>());
		}
	}
}
