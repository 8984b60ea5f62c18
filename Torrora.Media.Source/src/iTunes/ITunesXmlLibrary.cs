/*
 * Holds a library read from an XML stream and answers lookups by track id, track local id and
 * playlist id. LoadXMLLibrary reads the library id, then every track, then the playlists, and
 * raises a progress event for each track. It must run before any lookup, since the lists start
 * empty. Tracks are stored once in a list, and two dictionaries map each kind of track id to its
 * list index.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Torrora.Application.Logging;
using Torrora.Media.Music;
using Torrora.Media.Source.Music;
using Torrora.Application.Utilities.Constants;
using System.Xml;

namespace Torrora.Media.Source.iTunes
{
	public class ITunesXmlLibrary : IReadOnlyLibrarySimple,
	                                IIdResolver<IntegerTrackId, IMusicTrack>,
	                                IIdResolver<IntegerTrackLocalId, IMusicTrack>,
	                                IIdResolver<IntegerPlaylistId, IMusicPlaylist>
	{
		private IntegerLibraryId _id;
		
		private readonly List<IMusicPlaylist> _playlists;
		/// <summary>
		/// Both maps point into _tracks, so a track and its two index entries are added together
		/// and never removed.
		/// </summary>
		private readonly Dictionary<long, int> _trackIdToIndex;
		private readonly Dictionary<long, int> _trackLocalIdToIndex;
		private readonly List<IMusicTrack> _tracks;

		public ITunesXmlLibrary()
		{
			_tracks = new List<IMusicTrack>();
			_playlists = new List<IMusicPlaylist>();
			_trackIdToIndex = new Dictionary<long, int>();
			_trackLocalIdToIndex = new Dictionary<long, int>();
		}

		public void LoadXMLLibrary(Stream stream)
		{
			var reader = new ITunesXmlReader(new XmlTextReader(stream){XmlResolver = null});
			Id = reader.ReadLibraryID();
			int index;
			int tracksCount = 0;

			foreach(IMusicTrack track in reader.ReadTracks())
			{
				_tracks.Add(track);
				index = _tracks.Count - 1;
				// Dictionary.Add throws ArgumentException if the stream holds two tracks with the
				// same id or local id, which aborts the load part way.
				_trackIdToIndex.Add(track.Id.AsInt64, index);
				_trackLocalIdToIndex.Add(track.LocalId.AsInt64, index);
				// Post-increment reports the count before this track, so the first track sends 0.
				LibraryLoadStatusUpdate(tracksCount++, LibraryLoadProgress.LoadTrack);
			}

			// Playlists are read only after all tracks are indexed, and this library is passed in,
			// so its track lookups already work while playlists load.
			foreach(IMusicPlaylist playlist in reader.ReadPlaylists(this))
			{
				LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "Loaded playlist: " + playlist.Name);
				_playlists.Add(playlist);
			}

			reader.UpgradeArtSettingsFile();
		}

		/// <summary>
		/// Unlike the track Resolve overloads, a missing playlist gives null rather than an
		/// exception.
		/// </summary>
		public IMusicPlaylist Resolve(IntegerPlaylistId id)
		{
			foreach (IMusicPlaylist playlist in _playlists)
			{
				if (playlist.Id == id)
					return playlist;
			}
			
			return null;
		}

		#region IIdResolver<IntegerTrackId,IMusicTrack> Members

		public IMusicTrack Resolve(IntegerTrackId trackId)
		{
			IMusicTrack track;

			if(!TryResolve(trackId, out track))
			{
				throw new ArgumentOutOfRangeException("trackId");
			}

			return track;
		}

		public bool TryResolve(IntegerTrackId trackId, out IMusicTrack track)
		{
			track = null;
			int index;

			if(!_trackIdToIndex.TryGetValue(trackId.AsInt64, out index))
			{
				return false;
			}

			track = _tracks[index];
			return true;
		}

		/// <summary>
		/// Scans the playlists in order, skipping null entries, and the first match wins.
		/// </summary>
		public bool TryResolve(IntegerPlaylistId id, out IMusicPlaylist playlistFound)
		{
			bool found = false;
			playlistFound = null;

			foreach (IMusicPlaylist tempPlaylist in _playlists)
			{
				if (tempPlaylist != null && tempPlaylist.Id == id)
				{
					found = true;
					playlistFound = tempPlaylist;
					break;
				}
			}

			return found;
		}

		#endregion

		#region IIdResolver<IntegerTrackLocalId,IMusicTrack> Members

		public IMusicTrack Resolve(IntegerTrackLocalId trackId)
		{
			IMusicTrack track;

			if(!TryResolve(trackId, out track))
			{
				throw new ArgumentOutOfRangeException("trackId");
			}

			return track;
		}

		public bool TryResolve(IntegerTrackLocalId trackId, out IMusicTrack track)
		{
			track = null;
			int index;

			if(!_trackLocalIdToIndex.TryGetValue(trackId.AsInt64, out index))
			{
				return false;
			}

			track = _tracks[index];
			return true;
		}

		#endregion

		#region IReadOnlyLibrarySimple Members

		public IntegerLibraryId Id
		{
			get { return _id; }
			set { _id = value; }
		}

		public IEnumerable<IMusicTrack> Tracks
		{
			get { return _tracks; }
		}

		public bool IsCached
		{
			get { return false; }
		}

		/// <summary>
		/// All-items playlists are hidden here but are still found by Resolve and TryResolve.
		/// </summary>
		public IEnumerable<IMusicPlaylist> Playlists
		{
			get
			{
				foreach(IMusicPlaylist playlist in _playlists)
				{
					if(!playlist.IsAllItemsProvider)
					{
						yield return playlist;
					}
				}
			}
		}

		#endregion

    #region Events

    public event EventHandler<LibraryLoadProgressEventArgs> LibraryLoadProgressUpdate;

    #endregion

		#region Private helper methods

    private void LibraryLoadStatusUpdate(int currentTransferFileCount, LibraryLoadProgress progress)
    {
    	// Copying the handler to a local means a subscriber removed between the check and the call
    	// cannot cause a null invocation.
    	EventHandler<LibraryLoadProgressEventArgs> handler = LibraryLoadProgressUpdate;
			if(handler != null)
			{
				handler(this, new LibraryLoadProgressEventArgs(currentTransferFileCount, progress));
			}
		}

		#endregion
	}
}
