using System.IO;

namespace Torrora.Media.Source.iTunes {

	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using iTunesLib;
	using Common;
	using Torrora.Common.Utilities;
	using Application.Utilities.Constants;
	using CalneVio.Common.Utils;

	/// <summary>
	/// An adapter around the iTunes COM api
	/// </summary>
	public class ITunesComAdapter : DisposableBase, IITunesAdapter {
		#region Private member variables

		/// <summary>
		/// AcquireItunesCom gives up when the attempt number reaches 3, so starting at 1 allows at
		/// most two tries.
		/// </summary>
		private const int Attempts = 1;
		/// <summary>
		/// COM failures with this code are logged, and the track is skipped. Any other COM error is
		/// rethrown.
		/// </summary>
		private const int ComRetryErrorCode = -2147417846;
		private readonly IITunesDataSource _source;
		#endregion

		#region Public member variables
		protected DisposableCom.Typed<IiTunes> _iTunes;
		private bool _persistentIdAvailableViaCom;
		private bool _xmlUpdated;
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes an itunes adapter
		/// </summary>
		/// <param name="source">A data source to communicate with.</param>
		public ITunesComAdapter(IITunesDataSource source) {
			_source = source;
		} 

		/// <summary>
		/// An adapter with no data source (CalneVioHelper.Media's album art pass): ids come from the player alone.
		/// </summary>
		public ITunesComAdapter() {
		}
		#endregion

		#region Overrides
		protected override void Dispose(bool disposing) {
			// This is where we would free unmanaged resources
			ReleaseItunesAdapter();
		} 
		#endregion

		#region IITunesAdapter members

		/// <summary>
		/// Initializes the object.  If there are any errors during the initialization, they are propegated to the user.
		/// </summary>
		/// <exception cref="ITunesAdapterInitializationException">The exception detailing the initialization failure.</exception>
		public virtual void InitializeItunesAdapter() {
			// The handler is attached before connecting so that an XML update during startup is
			// not missed. It is detached again at the end.
			if(_source != null) {
				_source.LibraryChanged += XmlFileUpdated;
			}
			_xmlUpdated = false;

			_iTunes = AcquireItunesCom(Attempts);

			if(_iTunes == null) {
				throw new ITunesAdapterInitializationException();
			}

			_persistentIdAvailableViaCom = ITunesVersionCanGetPersistentID(_iTunes.Com.Version);

			if(!_persistentIdAvailableViaCom && _source != null) {
				// Without COM persistent ids, ids come from the XML library. This waits up to 3 ×
				// 2 s = 6 s for an update, and stops early if one arrives.
				for(var i = 0; !_xmlUpdated && i < 3; ++i) {
					System.Threading.Thread.Sleep(2000);
				}
			}

			if(_source != null) {
				_source.LibraryChanged -= XmlFileUpdated;
			}
		}

		/// <summary>
		/// Releases the handle to itunes com.
		/// </summary>
		public void ReleaseItunesAdapter() {
			if(_iTunes != null && !_iTunes.IsDisposed) {
				_iTunes.Dispose();
			}
		}

		/// <summary>
		/// Gets an enumerable list of all the iTunes tracks.
		/// </summary>
		/// <returns>An enumerable list of all the iTunes tracks.</returns>

		public virtual IEnumerable<ITunesTrack> GetTracks() {
			// This enumerates lazily, so COM calls happen as the caller iterates. A skipped track
			// produces nothing.
			var trackCollection = _iTunes.Com.LibraryPlaylist.Tracks;

			foreach(IITTrack track in trackCollection) {
				ITunesTrackBuilder builder;
				try {
					builder = new ITunesTrackBuilder(track);
					builder.PersistentId = this.GetPersistentId(track);
				}
				catch(System.Runtime.InteropServices.COMException ex) {
					if(ex.ErrorCode == ComRetryErrorCode) {
						Application.Logging.LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_ITUNES_COM_ERROR);
						builder = null;
					} else {
						throw;
					}
				}

				if(builder != null) {
					yield return builder.Build();
				}
			}
		}

		/// <summary>
		/// The player's tracks with these persistent ids; ids the player does not know are left out.
		/// </summary>
		public IEnumerable<ITunesTrack> GetTracks(IEnumerable<long> persistentIds) {
			return persistentIds.Select(id => GetTrack(new Torrora.Media.Music.IntegerTrackId(id))).Where(track => track != null);
		}

		/// <summary>
		/// Gets an iTunes track.
		/// </summary>
		/// <param name="trackId">The id of the track to get.</param>
		/// <returns>The iTunes track.  If the track was not found, then it returns null.</returns>
		public ITunesTrack GetTrack(Torrora.Media.Music.IntegerTrackId trackId) {
			var trackCollection = _iTunes.Com.LibraryPlaylist.Tracks;
			// The 64-bit id is split into its high and low 32-bit halves. Example:
			// 0x0000000100000002 becomes high 1 and low 2.
			var track = trackCollection.get_ItemByPersistentID((int) (trackId.AsInt64 >> 32),
				(int) (trackId.AsInt64 & 0xFFFFFFFF));

			if(track == null) {
				return null;
			}

			try {
				var builder = new ITunesTrackBuilder(track);
				builder.PersistentId = new Torrora.Media.Music.IntegerTrackId((long) track.TrackDatabaseID);
				return builder.Build();
			}
			catch(System.Runtime.InteropServices.COMException ex) {
				if(ex.ErrorCode == ComRetryErrorCode) {
					Application.Logging.LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_ITUNES_COM_ERROR);
					return null;
				} else {
					throw;
				}
			}
		}

		/// <summary>
		/// Get count of music tracks synchronously. 
		/// </summary>
		public virtual int TrackCount 
		{
			get {
				return _iTunes.Com.LibraryPlaylist.Tracks.Count;
			}
		}
		#endregion

		#region Private methods

		private void XmlFileUpdated(object sender, FileSystemEventArgs e) {
			_xmlUpdated = true;
		}

		/// <summary>
		/// Gets persistent id of iTunesLib.TrackClass object.  This is slow work and takes about
		/// 30 ms per com call, so 30 ms * track count.  2 mins at 4000 tracks :)
		/// </summary>
		/// <param name="track">iTunesLib.TrackClass object</param>
		/// <returns>PersistentID</returns>
		protected Torrora.Media.Music.IntegerTrackId GetPersistentId(IITTrack track) {
			Torrora.Media.Music.IntegerTrackId result;

			if(_persistentIdAvailableViaCom) {
				int comHigh;
				int comLow;

				var tempTrack = (object) track;

				_iTunes.Com.GetITObjectPersistentIDs(ref tempTrack, out comHigh, out comLow);

				// The low half is cast to uint so that sign extension does not overwrite the high
				// bits. For example, low -1 contributes 0xFFFFFFFF.
				result = new Torrora.Media.Music.IntegerTrackId((((long) comHigh) << 32) | (uint) comLow);
			} else {
				Torrora.Media.Music.IMusicTrack xmlTrack;
				var idResolver = _source.GetXmlReadOnlyTracks();
				// The XML lookup is keyed by the track's database id. If it fails, the error is
				// logged and thrown to the caller.
				idResolver.TryResolve(new Torrora.Media.Music.IntegerTrackLocalId((((long) track.TrackDatabaseID))), out xmlTrack);

				if(xmlTrack == null) {
					var ex = new System.ArgumentException("tag : xml resolve failed.");
					Application.Logging.LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_ITUNES_COM_ERROR);
					throw (ex);
				} else {
					result = xmlTrack.Id;
				}
			}

			return result;
		}

		private bool ITunesVersionCanGetPersistentID(string itunesVersion) {
			Application.Logging.LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_VERSION_INFO, "Attempting to parse iTunes version: ", itunesVersion);

			try {
				VersionInfo theVersion;
				theVersion = new VersionInfo(itunesVersion);

				// Only version 7.7 or later counts. Any parse failure is logged and treated as
				// false.
				return (theVersion.MajorVersion > 7) || (theVersion.MajorVersion == 7 && theVersion.MinorVersion > 6);
			}
			catch(System.Exception ex) {
				Application.Logging.LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
			}
			return false;
		}

		private DisposableCom.Typed<IiTunes> AcquireItunesCom(int attempt) {
			if(attempt >= 3) {
				return null;
			}

			try {
				var itunes = new iTunesAppClass();

				var result = DisposableCom.From<IiTunes>(itunes);
				// The first COM call after creation happens here, so a failure in it is handled by
				// the catch blocks below.
				result.Com.BrowserWindow.Minimized = true;
				return result;
			}
			catch(System.Runtime.InteropServices.COMException) {
				// If the process isn't running, there is nothing to retry against, so null is
				// returned.
				if(!ProcessHelper.IsProcessRunning("iTunes")) {
					return null;
				}

				LaunchItunesWithoutCom();

				return AcquireItunesCom(++attempt);
			}
			catch(System.InvalidCastException) {
				Application.Logging.LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ITUNES_COM_ERROR, "iTunes COM was not registered.  Attempting to launch iTunes and register it.");

				LaunchItunesWithoutCom();

				return AcquireItunesCom(++attempt);
			}
		}

		private static void LaunchItunesWithoutCom() {
			var applications = new InstalledApplications();
			var foundApps = applications.GetApplications();
			// A null entry means no install location was found. This method then logs and returns
			// without launching anything.
			var app = (RegistryApplicationDefinition) foundApps["iTunes"];

			if(app == null) {
				Application.Logging.LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ITUNES_COM_ERROR, "Unable to find iTunes install path in the registry so it could not be launched.");

				return;
			}

			using(var process = new System.Diagnostics.Process()) {
				process.StartInfo.FileName = app.InstallLocation + "iTunes.exe";
				// The executable is started with /regserver so that its COM server is registered.
				// The 1 s sleep gives it time before the next attempt.
				process.StartInfo.Arguments = "/regserver";
				process.StartInfo.UseShellExecute = true;

				if(!process.Start()) {
					Application.Logging.LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ITUNES_COM_ERROR, "iTunes failed to launch.  Attempted to launch file: ", process.StartInfo.FileName);
				} else {
					//Wait for itunes to finish launching
					System.Threading.Thread.Sleep(1000);
				}
			}
		}

		#endregion
	}


}
