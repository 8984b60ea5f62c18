/*
 * Reads the library of a running iTunes application over COM and turns it into a MusicLibrary. The
 * nested ITunesLibrary presents the COM library as a read-only library: tracks come from the
 * application's library playlist, and playlists come from its library source, queried again on
 * every enumeration. Each track's persistent Id is looked up through the supplied resolver by its
 * local id. GetLibrary builds the MusicLibrary once and caches it, and Playlists and GetTracks
 * read that cached library.
 */
using System;
using System.Collections.Generic;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Services.Tasks;
using Torrora.Media.Music;
using Torrora.Media.Source.Music;
using iTunesLib;

namespace Torrora.Media.Source.iTunes
{
	
	/// <summary>
	/// Reads the library of a running iTunes instance through its COM interface
	/// </summary>
	public class ITunesHelper
	{
		#region iTunes Library Mimicking

		private class ITunesLibrary : IReadOnlyLibrarySimple
		{
			/// <summary>
			/// Static, so every instance writes art paths into the same cache folder.
			/// </summary>
			private static readonly IFolderPath _artFolder = MediaSyncConstantFolders.UserMediaSyncArtCache;
			private readonly IITLibraryPlaylist _allSongsPlaylist;
			private readonly ITunesHelper _owner;

			public ITunesLibrary(ITunesHelper owner)
			{
				Validate.ParamNotNull(owner, "owner");
				_owner = owner;
				_allSongsPlaylist = _owner._itunes.LibraryPlaylist;
				// Every instance gets this same fixed id, whichever iTunes library is running.
				Id = new IntegerLibraryId(2555925980358461458L);
			}

			IntegerLibraryId _id;
			public IntegerLibraryId Id
			{
				get { return _id; }
				set { _id = value; }
			}

			public IEnumerable<IMusicTrack> Tracks
			{
				// Lazy, so each enumeration walks the COM playlist again.
				get { return GetTracksFromPlaylist(_allSongsPlaylist); }
			}

			public bool IsCached
			{
				get { return false; }
			}

			public IEnumerable<IMusicPlaylist> Playlists
			{
				get
				{
					foreach (IITPlaylist iTunesPlaylist in GetITunesPlaylists())
					{
						PlaylistBuilder playlist = new PlaylistBuilder();
						playlist.Id = new IntegerPlaylistId(iTunesPlaylist.playlistID);
						playlist.Name = iTunesPlaylist.Name;
						foreach (IMusicTrack track in GetTracksFromPlaylist(iTunesPlaylist))
						{
							// Playlists hold only the tracks that pass the filter in
							// GetTracksFromPlaylist.
							playlist.AddTrack(track.Id, false);
						}

						yield return playlist;
					}
				}
			}

			private IEnumerable<IMusicTrack> GetTracksFromPlaylist(IITPlaylist playlist)
			{
				if (playlist != null)
				{
					IFolderPath artFolder = FolderPathExtensions.Combine(Environment.SpecialFolder.LocalApplicationData,
																		 "AlbumArtCache", "LibraryId");
					artFolder.EnsureExists();

					// A null playlist yields nothing; otherwise each COM track is converted as the
					// enumeration proceeds.
					foreach (IITTrack track in playlist.Tracks)
					{
						MusicTrack builtTrack = new MusicTrack();

						builtTrack.LocalId = (IntegerTrackLocalId) (long) track.TrackDatabaseID;
						// Runs before the file and video filter below, so even tracks that are
						// later skipped must be known to the resolver; the dictionary resolver
						// throws KeyNotFoundException for an unknown one.
						builtTrack.Id = _owner._localIdResolver.Resolve(builtTrack.LocalId).Id;
						
						builtTrack.Title = track.Name;
						builtTrack.Artist = new MusicArtist(null, track.Artist);
						builtTrack.Album = new MusicAlbum(track.Album, null);
						// A track with no genre tag is left without one; the library files it under the unknown genre.
						if (!String.IsNullOrEmpty(track.Genre))
							builtTrack.Genre = new MusicGenre(null, track.Genre);
						builtTrack.LengthInSecs = track.Duration;
						builtTrack.ArtFilePath = GetArtFilePath(track);
						builtTrack.EstimatedSizeInBytes = track.Size;

						// Only file or CD tracks with a non-empty location and no video kind are
						// yielded; every other track is silently skipped.
						if (track is IITFileOrCDTrack)
						{
							IITFileOrCDTrack fileTrack = (IITFileOrCDTrack)track;

							if (!String.IsNullOrEmpty(fileTrack.Location) && fileTrack.VideoKind == ITVideoKind.ITVideoKindNone)
							{
								builtTrack.SetLocation(fileTrack.Location);
								yield return builtTrack;
							}
						}
					}
				}
			}

			private static IFilePath GetArtFilePath(IITTrack track)
			{
				return _artFolder.Combine<IFilePath>(GetArtFileName(track.Artist, track.Album));
			}

			private IEnumerable<IITPlaylist> GetITunesPlaylists()
			{
				foreach (IITPlaylist playlist in _owner._itunes.LibrarySource.Playlists)
				{
					yield return playlist;
				}
			}
		}

		#endregion

		readonly iTunesLib.iTunesApp _itunes;
		readonly ITunesLibrary _itunesLibrary;
		MusicLibrary _library;
		private readonly IIdResolver<IntegerTrackLocalId, IMusicTrack> _localIdResolver;

		/// <summary>Creates an instance from the given library model.</summary>
		/// <param name="resolver">an object that can resolve <see cref="IntegerTrackLocalId"/> to <see cref="IMusicTrack"/></param>
		public ITunesHelper(IIdResolver<IntegerTrackLocalId, IMusicTrack> resolver)
		{
			Validate.ParamNotNull(resolver, "resolver");
			// Creating the COM object comes first because the ITunesLibrary constructor reads
			// _itunes.LibraryPlaylist immediately.
			_itunes = new iTunesLib.iTunesAppClass();
			_itunesLibrary = new ITunesLibrary(this);
			_localIdResolver = resolver;
		}

		/// <summary>
		/// Reads _library, so GetLibrary must have been called first.
		/// </summary>
		public IEnumerable<IMusicPlaylist> Playlists
		{
			get
			{
				foreach (IMusicPlaylist playlist in _library.Playlists)
				{
					yield return playlist;
				}
			}
		}
		
		public MusicLibrary GetLibrary()
		{
			if (_library == null)
			{
				// Built once and cached, using CancellationToken.None, so this build cannot be
				// cancelled.
				_library = MusicLibrary.GetLibrary(_itunesLibrary, System.Threading.CancellationToken.None);
			}
			return _library;
		}

		public IEnumerable<IMusicTrack> GetTracks()
		{
			// Also depends on GetLibrary having populated _library.
			return ((IReadOnlyLibrarySimple) _library).Tracks;
		}

		public static string GetArtFileName(string artistName, string albumName)
		{
			// Upper-casing makes the name independent of case, so "abba"+"gold" and "ABBA"+"GOLD"
			// map to the same file; a null artist or album is treated as empty.
			string artistAlbum = String.Format("{0}{1}", (artistName ?? String.Empty).ToUpperInvariant(), (albumName ?? String.Empty).ToUpperInvariant());
			// The hash is formatted in hex without padding, so a hash of 255 gives "FF.jpg" and a
			// negative hash gives eight hex digits, such as "FFFFFFFF.jpg" for -1.
			return String.Format("{0}.jpg", artistAlbum.GetHashCode().ToString("X"));
		}
	}
}
