using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Services.Tasks;

namespace Torrora.Media.Source.iTunes
{
	/// <summary>
	/// Notifies when an underlying iTunes XML datasource has been updated on disk.
	/// </summary>
	internal sealed class ITunesXmlDataSourceChangeWatcher : DisposableBase, IDataSourceChangeWatcher
	{
		private bool _isUpdating;
		private int _numberWaiting;
		private FileSystemWatcher _libraryWatcher;
		private object _libraryWatcherLock;

		/// <summary>Initializes an instance that will watch the given iTunes XML file for changes.</summary>
		/// <param name="iTunesXmlFile">the path of the XML file to watch for modifications</param>
		/// <exception cref="DataSourceUnavailableException">if the file can't be watched for some reason</exception>
		public ITunesXmlDataSourceChangeWatcher(IFilePath iTunesXmlFile)
		{
			// Create a new FileSystemWatcher and set its properties.
			try
			{
				_libraryWatcher = iTunesXmlFile.WatchFile();
				// Events only flow after Start sets EnableRaisingEvents.
				_libraryWatcher.Changed += OnLibraryChanged;
			}
			catch (Exception e)
			{
				throw new DataSourceUnavailableException(e);
			}

			_libraryWatcherLock = new object();
			_numberWaiting = 0;
			_isUpdating = false;
		}

		/// <summary>Notifies clients that the monitoried datasource has updated the data it is giving the user.</summary>
		public event EventHandler DataSourceChanged;

		public void Start()
		{
			Validate.NotDisposed(this);
			_libraryWatcher.EnableRaisingEvents = true;
		}

		public void Stop()
		{
			if (!IsDisposed)
				_libraryWatcher.EnableRaisingEvents = false;
		}

		// Names the media sync engine's iTunes importer (Torrora.Media.Sync) uses while it writes to the library.
		public void Pause() { Stop(); }

		public void Resume() { Start(); }

		protected override void Dispose(bool disposing)
		{
			if (disposing && _libraryWatcher != null)
			{
				_libraryWatcher.Dispose();
				_libraryWatcher = null;
				_libraryWatcherLock = null;
			}
			base.Dispose(disposing);
		}

		private void OnLibraryChanged(object sender, FileSystemEventArgs e)
		{
			int waiting = 0;
			object syncLock = _libraryWatcherLock;
			if (syncLock == null)
				return;
			// Don't allow more than one event at a time since another event might kick in quickly.
			lock(syncLock)
			{
				// A busy watcher queues the caller with a ticket number; only the newest waiter
				// goes on to raise the event.
				if (_isUpdating || _numberWaiting > 0)
					waiting = ++_numberWaiting;
				else
					_isUpdating = true;
			}

			if (waiting > 0)
			{
				// Polls once a second without the lock until the running update clears
				// _isUpdating.
				while (_isUpdating)
				{
					Thread.Sleep(1000);
				}

				lock(syncLock)
				{
					// An older ticket, or losing the race to another thread, drops this event;
					// several quick changes collapse into a single reload.
					if (waiting < _numberWaiting || _isUpdating)
						return;

					_isUpdating = true;
					_numberWaiting = 0;
				}
			}

			// we don't want the DataSourceChanged event to acquire a lock on _libraryWatcherLock
			// because it's calling into the datasource, and a datasource can be blocked calling
			// this class's Stop() method. because the other thread holds the lock on _libraryWatcherLock
			// that would cause a deadlock.
			try
			{
				if (DataSourceChanged != null)
					DataSourceChanged(sender, e);
			}
			finally
			{
				// Cleared outside the lock, even if a handler throws.
				_isUpdating = false;
			}
		}
	}
}
