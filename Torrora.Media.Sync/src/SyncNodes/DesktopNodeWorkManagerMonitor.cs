namespace Torrora.Media.Sync.SyncNodes
{
	using System;
	using System.Collections.Generic;
	using Microsoft.Practices.Unity;
	using Torrora.Application.Utilities.Constants;
	using Torrora.Common.Utilities;
	using Torrora.Common.Utilities.Events;
	using CalneVio.Common.Extensions;
	using Torrora.Media.Music;
	using Torrora.Media.Source.Music;
	using Torrora.Media.Sync.SyncEngine;
	using Torrora.Media.Sync.SyncEngine.ConflictManagement;

	/// <summary>
	/// Gathers device-copied tracks and imported playlists as work items complete, then imports
	/// them together in one batch when the work queue goes idle.
	/// </summary>
	public class DesktopNodeWorkManagerMonitor : DisposableBase
	{
		#region Constructors
		public DesktopNodeWorkManagerMonitor(DesktopNode desktopNode)
		{
			_desktopNode = desktopNode;
			SubscribeToEvents();
		}
		#endregion Constructors

		#region Methods (Private)
		private void SubscribeToEvents()
		{
			_desktopNode.NodeWorkManager.WorkItemCompleted += OnWorkItemCompleted;
			_desktopNode.NodeWorkManager.WorkQueueIdle += OnWorkQueueIdle;
		}

		/// <summary>
		/// Called when one of the work item queues ends up empty.
		/// </summary>
		private void OnWorkQueueIdle(object sender, EventArgs e)
		{
			//The checks are performed in TryImportMusic itself.
			TaskWithLogging.StartNew(TryImportMusic, "Importing music");
		}

		private void TryImportMusic()
		{
			try
			{
				//Copy files in lists and release locks
				List<SerializableMusicTrack> tracksToImport;
				// Snapshot and clear under the lock so that items completing during a long import
				// wait for the next idle event instead of being lost or imported twice.
				lock (_tracksToImportLock)
				{
					tracksToImport = new List<SerializableMusicTrack>(_tracksToImport);
					_tracksToImport.Clear();
				}

				List<DeviceImportedPlaylist> listToImport;
				lock (_playlistToImportLock)
				{
					listToImport = new List<DeviceImportedPlaylist>(_playlistsToImport.Values);
					_playlistsToImport.Clear();
				}

				// An idle event can arrive with nothing collected, and then the import call is
				// skipped.
				if (listToImport.Count == 0 && tracksToImport.Count == 0)
				{
					//Nothing to import
					return;
				}

				MusicImportHelper.ImportMusic(_desktopNode.ActiveMusicSource, tracksToImport, listToImport);
			}
			catch (Exception ex)
			{
				// This runs on a background task, so failures are only logged here. The snapshot
				// already taken is not put back, and those items are not retried.
				Torrora.Application.Logging.LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UBER_DEBUG);
			}
		}

		/// <summary>
		/// Collects music tracks copied from the device and imported playlists so they can be imported into the library.
		/// </summary>
		private void OnWorkItemCompleted(object sender, WorkItemArgs e)
		{
			if (e.WorkDescription.WorkType == WorkType.Copy ||
				e.WorkDescription.WorkType == WorkType.Sync ||
				e.WorkDescription.WorkType == WorkType.Update)
			{
				if (e.WorkDescription.MediaSource == MediaSource.Device)
				{
					//If the media item is a music track, add it to the list of already copied tracks
					//The list will be cleared when importing them to the actual library
					IMusicTrack sourceTrack = e.WorkDescription.Command.SourceMediaItem as IMusicTrack;
					if (sourceTrack != null)
					{
						SerializableMusicTrack musicTrack = SerializationHelper.ToSerializableMusicTrack(sourceTrack);
						// The stored location is the work item's assigned path, not the location
						// held by the source track.
						musicTrack.Location = e.WorkDescription.AssignedPath.OriginalPath;
						lock (_tracksToImportLock)
						{
							_tracksToImport.Add(musicTrack);
						}
						// Returning here means a completed track item is never also checked as a
						// playlist import.
						return;
					}
				}
			}
			// For playlist imports
			PlaylistImportCommand command = e.WorkDescription.Command as PlaylistImportCommand;
			if (command != null)
			{
				lock (_playlistToImportLock)
				{
					// Keyed by playlist id, so a playlist imported twice before the queue goes
					// idle is imported once, using the latest instance.
					_playlistsToImport[command.Playlist.Id] = command.Playlist;
				}
			}
		}
		#endregion Methods (Private)

		#region Methods (Protected)

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Unhook from the node's work manager so it no longer holds or calls this instance
				// after disposal.
				_desktopNode.NodeWorkManager.WorkItemCompleted -= OnWorkItemCompleted;
				_desktopNode.NodeWorkManager.WorkQueueIdle -= OnWorkQueueIdle;
			}
			base.Dispose(disposing);
		}
		#endregion Methods (Protected)

		private readonly DesktopNode _desktopNode;
		private readonly HashSet<SerializableMusicTrack> _tracksToImport = new HashSet<SerializableMusicTrack>();
		private readonly Dictionary<long, DeviceImportedPlaylist> _playlistsToImport = new Dictionary<long, DeviceImportedPlaylist>();
		private readonly object _tracksToImportLock = new object();
		private readonly object _playlistToImportLock = new object();
	}
}
