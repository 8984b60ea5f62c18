/*
 * Tracks space promised to pending file writes on one drive so that reservations stay within its
 * free space. Start binds a NetworkDriveSpaceWatcher and seeds the free-space figure, and each
 * watcher update replaces it and resets the copied total, so written bytes are counted only until
 * the next reading. TryReservePath books a path and its size against what remains, and TryCheckIn
 * releases it. Path keys go through DriveMapping.RemoveLocationKey and compare case-insensitively,
 * and one lock guards the counters and the path map.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Common.Utilities.Log;
using log4net;

namespace Torrora.Common.Filesystem
{
	public class UnifiedDriveReservations : DisposableBase
	{
		/// <summary>
		/// Free space at or below 100 MiB makes IsLowOnSpace true, whatever minimum was passed in.
		/// </summary>
		const long LowOnSpaceThreshold = 100 * 1024 * 1024; // 100MB
		readonly UnifiedFileSystem _fileSystem;
		readonly bool _reserveFolders;
		NetworkDriveSpaceWatcher _driveSpaceWatcher;

		readonly IDictionary<string, long> _reservedPaths;
		readonly long _minimumFreeSpace;

		bool _isStarted;
		long _freeSpace;
		long _reservedSpace;
		/// <summary>
		/// Bytes checked in as written since the last watcher reading, still subtracted from free
		/// space until the next update.
		/// </summary>
		long _copiedSpace;

		public event EventHandler<FileReservedEventArgs> FileReserved;

		readonly object _reservationsLock = new object();
		readonly object _isStartedLock = new object();

		public UnifiedDriveReservations( UnifiedFileSystem fileSystem, long minimumFreeSpace, bool reserveFolders = false )
		{
			_fileSystem = fileSystem;
			_reserveFolders = reserveFolders;
			_minimumFreeSpace = minimumFreeSpace;

			_reservedPaths = new Dictionary<string, long>( StringComparer.InvariantCultureIgnoreCase );
		}

		public void Start( NetworkDriveSpaceWatcher watcher )
		{
			// A second Start is ignored and keeps the first watcher; free space is read before the
			// watcher is subscribed to and started.
			lock( _isStartedLock )
			{
				if( _isStarted )
				{
					LogUtility.Logger.Debug( "UnifiedDriveReservations [Start] - ERROR - already started" );
					return;
				}

				_driveSpaceWatcher = watcher;
				_freeSpace = _driveSpaceWatcher.FreeSpace;

				SubscribeToWatcherEvents();
				_driveSpaceWatcher.Start();

				_isStarted = true;
			}
		}

		public void Stop()
		{
			lock( _isStartedLock )
			{
				if( ! _isStarted )
				{
					return;
				}

				UnsubscribeFromWatcherEvents();
				_driveSpaceWatcher.Stop();
				_driveSpaceWatcher = null;

				_freeSpace = 0;

				_isStarted = false;
			}
		}

		public bool TryReservePath( string originalPath )
		{
			return TryReservePath( originalPath, 0 );
		}

		public bool TryReservePath( string originalPath, long size )
		{
			originalPath = DriveMapping.RemoveLocationKey( originalPath );

			var isSuccess = false;
			string parent;
			long free;
			lock( _reservationsLock )
			{
				// A path that is already reserved succeeds again without booking its size twice.
				if( _reservedPaths.ContainsKey( originalPath ) )
				{
					return true;
				}

				parent = _fileSystem.GetParentDirectory( originalPath );

				ReserveFolders( parent );

				// Example: 500 MB free, 100 reserved, 50 copied and a 200 minimum leave 150 MB, so
				// a 150 MB request fails because the test is strict, and even a zero-size request
				// fails once this reaches zero.
				free = _freeSpace - _reservedSpace - _copiedSpace - _minimumFreeSpace;

				if( size < free )
				{
					_reservedPaths.Add( originalPath, size );
					_reservedSpace += size;

					isSuccess = true;
				}
			}

			// The event is raised after the lock is released, so handlers do not run while it is
			// held.
			if( isSuccess )
			{
				RaiseFileReserved( originalPath, parent );
			}

			return isSuccess;
		}

		void ReserveFolders( string parent )
		{
			if( _reserveFolders )
			{
				// Walks upward, adding each ancestor with zero size, until the parent is null or
				// is already in the map.
				while( parent != null &&
				       ! _reservedPaths.ContainsKey( parent ) )
				{
					_reservedPaths.Add( parent, 0 );
					parent = _fileSystem.GetParentDirectory( parent );
				}
			}
		}

		public bool TryCheckIn( string path, bool isError = false )
		{
			path = DriveMapping.RemoveLocationKey( path );

			long size;
			lock( _reservationsLock )
			{
				if( _reservedPaths.TryGetValue( path, out size ) )
				{
					_reservedSpace -= size;

					// A failed write frees its reservation without adding to the copied total.
					if( ! isError )
					{
						_copiedSpace += size;
					}

					_reservedPaths.Remove( path );

					return true;
				}
			}

			return false;
		}

		public bool IsReserved( string path )
		{
			path = DriveMapping.RemoveLocationKey( path );

			bool contains;
			lock( _reservationsLock )
			{
				contains = _reservedPaths.ContainsKey( path );
			}

			return contains;
		}

		public bool IsLowOnSpace
		{
			get
			{
				bool lowOnSpace;
				lock( _reservationsLock )
				{
					lowOnSpace = _freeSpace <= LowOnSpaceThreshold;
				}

				return lowOnSpace;
			}
		}

		public bool HasReservations
		{
			get
			{
				bool hasReservations;
				lock( _reservationsLock )
				{
					hasReservations = _reservedPaths.Count > 0;
				}

				return hasReservations;
			}
		}

		void OnFreeSpaceUpdated( object sender, EventArgs e )
		{
			lock( _reservationsLock )
			{
				_copiedSpace = 0;
				_freeSpace = _driveSpaceWatcher.FreeSpace;
			}
		}

		void RaiseFileReserved( string originalPath, string parentPath )
			=> Eventer.Raise( this, FileReserved, new FileReservedEventArgs { OriginalPath = originalPath, Parent = parentPath } );

		void SubscribeToWatcherEvents()
		{
			if( _driveSpaceWatcher != null )
			{
				_driveSpaceWatcher.FreeSpaceUpdated += OnFreeSpaceUpdated;
			}
		}

		void UnsubscribeFromWatcherEvents()
		{
			if( _driveSpaceWatcher != null )
			{
				_driveSpaceWatcher.FreeSpaceUpdated -= OnFreeSpaceUpdated;
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				Stop();
			}

			base.Dispose( disposing );
		}
	}
}
