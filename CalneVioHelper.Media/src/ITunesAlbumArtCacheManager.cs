using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Native;
using CalneVio.Common.Utils;
using Torrora.Media;
using Torrora.Media.Format.ITC;
using Torrora.Media.Music;
using Torrora.Media.Source.iTunes;
using Torrora.Common.Utilities;

namespace CalneVioHelper.Media
{
    /// <summary>
    /// Writes album art into the cache folder as "{album id in hex}.jpg", taken either from the
    /// player's .itc files or through its automation interface.
    /// </summary>
    public class ITunesAlbumArtCacheManager 
    {
		private IFolderPath _cachePath;
	    private IMusicLibrary _musicLibrary;


		public ITunesAlbumArtCacheManager(IFolderPath cachePath, IMusicLibrary library) {
			_musicLibrary = library;
			NewEmbeddedAlbumArtTrackIds = new HashSet<long>();
			NewNonEmbeddedAlbumArtTrackIds = new HashSet<long>();
			_cachePath = cachePath;
			_cachePath.EnsureExists(FileInfoRefreshPolicy.Bypass);
		}

		public HashSet<long> NewNonEmbeddedAlbumArtTrackIds { get; set; }

		public HashSet<long> NewEmbeddedAlbumArtTrackIds { get; set; }

		/// <summary>
		/// Returns false when tracks still need the automation interface and the player is not
		/// running, or when that interface fails. True otherwise, including when nothing was
		/// needed.
		/// </summary>
		public bool ProcessAlbums(IEnumerable<IMusicAlbum> albums) {
			var currentItunesCache = GetCurrentItunesCache();
			var candidateTracks = new List<IntegerTrackId>();
			var embeddedTracks = new Dictionary<IFilePath, MusicAlbum>();

			NewEmbeddedAlbumArtTrackIds.Clear();
			foreach (var musicAlbum in albums) {
				var album = (MusicAlbum) musicAlbum;
				bool foundInEmbeddedArtworkCache = false;
				IFilePath embeddedArtworkFile = null;

				IntegerTrackId trackId = null;
				// Tracks checked before the first cache hit are also added as candidates. An album
				// with no hit adds all of its tracks.
				foreach (var track in album.Items) {
					trackId = track.Id;
					if (currentItunesCache.TryGetValue(track.Id, out embeddedArtworkFile)) {
						foundInEmbeddedArtworkCache = true;
						break; // No need to check other tracks in the album since we've found one.
					}
					if (trackId != null) {
						candidateTracks.Add(trackId);
					}
				}
				if (foundInEmbeddedArtworkCache) {
					// Keyed by .itc path. Two albums resolving to one file would make Add throw.
					embeddedTracks.Add(embeddedArtworkFile, album);
					NewEmbeddedAlbumArtTrackIds.Add(trackId.Id);
				}
			}

			var cacheable = CacheAlbumArtFromItunesCache(embeddedTracks);
			if (candidateTracks.Count > 0 || cacheable.Count > 0) {
				if (ITunesIsRunning()) {
					// Files that could not be decoded or saved are retried through the automation
					// interface.
					candidateTracks.AddRange(cacheable);
					if (!CacheAlbumArtFromItunesAPI(candidateTracks)) {
						LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALBUM_ART_CACHE, "Failed to cache iTunes album art fetched using the COM API.");
						return false;
					}
				}
				else {
					return false;
				}
			}

			return true;
		}

		private bool CacheAlbumArtFromItunesAPI(List<IntegerTrackId> candidateTracks) {
			ITunesComAdapter iTunesComAdapter = null;
			using (iTunesComAdapter = new ITunesComAdapter()) {

				try {
					iTunesComAdapter.InitializeItunesAdapter();
				}
				catch (ITunesAdapterInitializationException) {
					LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALBUM_ART_CACHE, "Failed to acquire the iTunes COM.");
					return false;
				}

				List<ITunesTrack> iTunesTracks = null;
				try {
					iTunesTracks = iTunesComAdapter.GetTracks(candidateTracks.Select(trackId => trackId.AsInt64)).ToList();
					if (iTunesTracks.Count == 0) {
						return false;
					}

					NewNonEmbeddedAlbumArtTrackIds.Clear();
					var cachedAlbumIds = new HashSet<IntegerAlbumId>();
					foreach (var iTunesTrack in iTunesTracks) {
						// Cached albums are tracked by ID so only the first track with saveable
						// artwork is used for each album.
						var sourceTrack = (IMusicTrack) _musicLibrary[iTunesTrack.PersistentId];

						// We don't want to process every track, but instead simply stop when we have an image.
						// We can't do this up above (when we make the call to iTunes), because if we find we don't have any album art,
						// we don't want to request the context of the entire library, which can take a while.
						// Quickly stopping what we are doing when we find an album art, which iTunes artwork can provide us
						// for both embedded and downloaded art is mucho quicker.
						if (!cachedAlbumIds.Contains(sourceTrack.Album.Id) && !iTunesTrack.ArtworkIsNull && SaveITunesArtwork(iTunesTrack, sourceTrack.Album.Id)) {
							cachedAlbumIds.Add(sourceTrack.Album.Id);
							NewNonEmbeddedAlbumArtTrackIds.Add((long)sourceTrack.Id);
						}
					}
				}
				catch (COMException ce) {
					LogManager.FENRETOLogger.WriteExceptionToLog(ce, Application.Utilities.Constants.LogConstants.LOG_ID_ITUNES_COM_ERROR);
					return false;
				}
				finally {
					// Each returned track wraps a COM object and is disposed even when the loop
					// throws.
					if (iTunesTracks != null) {
						foreach (var iTunesTrack in iTunesTracks) {
							iTunesTrack.Dispose();
						}
					}
				}
			} // using (iTunesComAdapter = new iTunesComAdapter())
			
			return true;
		}

	    private bool SaveITunesArtwork(ITunesTrack iTunesTrack, IntegerAlbumId albumId) {
			// Writes go to a temp file beside the target first. CacheNewArtworkIfNecessary then
			// either moves it into place or discards it.
			IFilePath artworkPath = _cachePath.ChildFileWithExtension(albumId.AsInt64.ToString("X"), "jpg");
	        IFilePath tempArtPath = _cachePath.ChildFileWithExtension(artworkPath.FileName,  ".$$");
	        
	        if (iTunesTrack.TrySaveArtworkToFile(tempArtPath.OriginalPath)) {
	            CacheNewArtworkIfNecessary(artworkPath, tempArtPath);
	            return true;
	        }

	        return false;
	    }

		private Dictionary<IntegerTrackId, IFilePath> GetCurrentItunesCache() {
			var currentItunesCache = new Dictionary<IntegerTrackId, IFilePath>();
			var iTunesCacheFolder = new DirectoryInfo(ITunesPreferenceReader.GetiTunesLibraryFolder().OriginalPath);
			// Keeps the first file found for each track ID. Later duplicates in other subfolders
			// are ignored.
			foreach (var itcFile in iTunesCacheFolder.EnumerateFiles("*.itc*", SearchOption.AllDirectories)) {
				var itcFilePath = new FilePath(itcFile.FullName);
				var trackId = ConvertItunesCacheFilenameToTrackId(itcFilePath.FileNameWithoutExtension);
				if (!currentItunesCache.ContainsKey(trackId)) {
					currentItunesCache.Add(trackId, itcFilePath);
				}
			}
			return currentItunesCache;
		}

		/// <summary>
		/// Given an iTunes cache CDR file name, get the track ID, which in this case is the persistent ID provided by iTunes.
		/// iTunes files have a form {Album ID}-{Base 16 Track ID}.itc, where album id is decimal (but uninteresting for our purposes).
		/// The ID we are trying to discover is the base 16 number following the '-'.
		/// </summary>
		/// <param name="filenameWithoutExtension">String containing the file name.</param>
		/// <returns>Base 16 number following the '-' in the file.</returns>
		private IntegerTrackId ConvertItunesCacheFilenameToTrackId(string filenameWithoutExtension) {
			// With no hyphen, IndexOf gives -1 and the whole name is parsed. A non-hex suffix
			// makes long.Parse throw. For example, "123-00FF" gives 255.
			var indexOfHyphen = filenameWithoutExtension.IndexOf('-');
			var idStr = filenameWithoutExtension.Substring(indexOfHyphen + 1, filenameWithoutExtension.Length - indexOfHyphen - 1);
			return new IntegerTrackId(long.Parse(idStr, NumberStyles.HexNumber));
		}

	    private List<IntegerTrackId> CacheAlbumArtFromItunesCache(Dictionary<IFilePath, MusicAlbum> embeddedTracks) {
			var cacheable = new List<IntegerTrackId>();
			foreach (var itcFile in embeddedTracks) {
			    using (Bitmap image = ITCFile.GetImage(itcFile.Key)) {
			        if (image == null) {
			            var failingTrackId = ConvertItunesCacheFilenameToTrackId(itcFile.Key.FileNameWithoutExtension);
			            cacheable.Add(failingTrackId);
			            continue;
			        }

			        if (!CacheArtwork(image, itcFile.Value.Id)) {
			            var failingTrackId = ConvertItunesCacheFilenameToTrackId(itcFile.Key.FileNameWithoutExtension);
			            cacheable.Add(failingTrackId);
			        }
			    }
			}
			return cacheable;
		}

	    private bool CacheArtwork(Bitmap artwork, IntegerAlbumId albumId) {
	        IFilePath artworkPath = _cachePath.ChildFileWithExtension(albumId.AsInt64.ToString("X"), "jpg");
	        IFilePath tempArtPath = _cachePath.ChildFileWithExtension(artworkPath.FileName, ".$$");

	        try {
	            artwork.Save(tempArtPath.OriginalPath, System.Drawing.Imaging.ImageFormat.Jpeg);
	            CacheNewArtworkIfNecessary(artworkPath, tempArtPath);
	        }
	        catch (System.Runtime.InteropServices.ExternalException ee) {
	            LogManager.FENRETOLogger.WriteExceptionToLog(ee, Application.Utilities.Constants.LogConstants.LOG_ID_ITUNES_COM_ERROR);
	        }

	        // Returns true even when the save threw and was logged, so callers treat that album as
	        // cached.
	        return true;
	    }
    
		private void CacheNewArtworkIfNecessary(IFilePath artworkPath, IFilePath tempArtPath) {
			bool replace = true;
			// Compares by size only. An equal-length new image is discarded and the existing file
			// kept. Failed size reads leave 0, which can match.
			if (artworkPath.Exists) {
				long artworkFileSize;
				artworkPath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.Bypass, out artworkFileSize);
				long tempArtFileSize;
				tempArtPath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.Bypass, out tempArtFileSize);

				if (artworkFileSize == tempArtFileSize) {
					replace = false;
				}
			}
			if (replace) {
				tempArtPath.TryMove(artworkPath, MoveFileFlags.ReplaceExisting);
			} else {
				tempArtPath.TryDelete();
			}
		}

		private bool ITunesIsRunning() {
			return ProcessHelper.IsProcessRunning("iTunes");
		}

		/// <summary>
		/// Fetch artwork contained in iTunes iTC embedded artwork.
		/// </summary>
		/// <param name="fullPath">String containing the path to the candidate iTC iTunes file.</param>
		/// <param name="track">out value which, if the call is successful, yields the track associated with 
		/// the artwork we are caching.</param>
		/// <returns>True if artwork is successfully cached, otherwise false</returns>
		public bool CacheItcFile(IFilePath fullPath, out IMusicTrack track) {
			track = null;
			using (var image = ITCFile.GetImage(fullPath)) {
				if (image != null) {
					var trackId = ConvertItunesCacheFilenameToTrackId(fullPath.FileNameWithoutExtension);
					IMediaItem mediaItem;
					if (_musicLibrary.TryResolve(trackId, out mediaItem)) {
						track = (IMusicTrack)mediaItem;
						return CacheArtwork(image, track.Album.Id);
					}
				}
			}
			return false;
		}
	}
}
