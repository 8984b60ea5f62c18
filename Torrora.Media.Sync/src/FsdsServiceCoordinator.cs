using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace Torrora.Media.Sync
{
	/// <summary>
	/// Waits for the import service's refresh to capture which imported files are still on the
	/// device, so sync selections can be checked against those originals.
	/// </summary>
	public class FsdsServiceCoordinator : DisposableBase
	{
		#region Constructor

		public FsdsServiceCoordinator(IFsdsSyncService syncService, IFsdsImportService importService)
		{
			SyncService = syncService;
			ImportService = importService;

			// Manual reset: once signalled it stays set, so every later waiter passes immediately.
			_waitForImportRefreshOrFailure = new EventWaitHandle(false, EventResetMode.ManualReset);
			SubscribeToEvents();
		}
		#endregion

		#region Public Properties

		public bool IsInitialized
		{
			// Becomes true only after a completed import refresh; a failed refresh leaves the map
			// null.
			get { return OriginalImportMap != null; }
		}

		/// <summary>
		/// Gets a value indicating whether the coordinator has failed.
		/// </summary>
		public bool IsFailed
		{
			get { return ImportService.ServiceRefreshFailureReason != ServiceRefreshFailedReason.None && OriginalImportMap == null; }
		}

		/// <summary>
		/// Returns true if any of the newly imported files the user has selected to sync
		/// are those that the current GallaVia device was imported from.
		/// </summary>
		public bool AreNewImportOriginalsSelectedForSync
		{
			get
			{
				var originalImportMap = OriginalImportMap;
				// Precondition: only valid after initialization; check IsInitialized or use
				// TryGetOriginalImportMap first.
				Validate.AssertNotNull(originalImportMap);
				// Only selected items not yet on the sync destination count, and a match is by
				// file path among the imported originals.
				return SyncService.GetSelectedItems().Where((item) => !SyncService.IsItemOnDestination(item)).Any((item) => originalImportMap.ContainsKey(item.FilePath));
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Gets the original import map, waiting on timeout if it's not available.
		/// The timeout is used to wait on the import to refresh and report failure or refresh complete so that we can
		/// return the map or null depending on whether or not the refresh failed.
		/// </summary>
		public bool TryGetOriginalImportMap(out IDictionary<IFilePath, IFilePath> originalImportMap, int timeout)
		{
			Validate.ParamGreaterThanZero(timeout, "timeout");
			originalImportMap = OriginalImportMap;
			if (originalImportMap != null)
			{
				return true;
			}

			// Gives up at once when the import service already reports a failure. After the wait,
			// the map is read once more; if it is still null, as after a failure or disposal,
			// false is returned.
			if (ImportService.ServiceRefreshFailureReason == ServiceRefreshFailedReason.None &&
				_waitForImportRefreshOrFailure.WaitOne(timeout))
			{
				originalImportMap = OriginalImportMap;
			}
			return originalImportMap != null;
		}
		#endregion

		#region Private Properties

		private IDictionary<IFilePath, IFilePath> OriginalImportMap
		{
			get
			{
				lock (_originalImportMapLock)
				{
					return _originalImportMap;
				}
			}
			set
			{
				lock (_originalImportMapLock)
				{
					_originalImportMap = value;
				}
			}
		}

		private IFsdsSyncService SyncService { get; set; }

		private IFsdsImportService ImportService { get; set; }
		#endregion

		#region Private Methods

		private void OnImportRefreshComplete(object sender, MediaSourceEventArgs e)
		{
			// The map is stored before the signal so waiters released by Set see it.
			OriginalImportMap = ImportService.GetImportedFilesStillOnDevice();
			_waitForImportRefreshOrFailure.Set();
		}

		private void OnImportRefreshFailed(object sender, ServiceRefreshFailedEventArgs e)
		{
			// A failure signals without setting the map, so waiters wake and return false instead
			// of waiting out the timeout.
			_waitForImportRefreshOrFailure.Set();
		}

		private void SubscribeToEvents()
		{
			ImportService.RefreshComplete += OnImportRefreshComplete;
			ImportService.RefreshFailed += OnImportRefreshFailed;
		}

		private void UnsubscribeFromEvents()
		{
			ImportService.RefreshComplete -= OnImportRefreshComplete;
			ImportService.RefreshFailed -= OnImportRefreshFailed;
		}
		#endregion
		#region Member Variables
		private IDictionary<IFilePath, IFilePath> _originalImportMap;
		private readonly object _originalImportMapLock = new object();

		private readonly EventWaitHandle _waitForImportRefreshOrFailure;
		#endregion
		#region IDisposable Members

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				UnsubscribeFromEvents();
				// Signalled on dispose to release any thread still blocked in
				// TryGetOriginalImportMap.
				_waitForImportRefreshOrFailure.Set();
			}

			base.Dispose(disposing);
		}
		#endregion
	}
}
