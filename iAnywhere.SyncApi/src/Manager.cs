/*
 * Single shared sync manager that starts a synchronization through SyncObject, refuses a start
 * while one is running, and records a cancel request only while a sync is in progress. The two
 * flags are read and written under a static lock, and setting SyncInProgress raises
 * PropertyChanged.
 */
using System;
using System.ComponentModel;

namespace iAnywhere.SyncApi
{
	/// <summary>
	/// Responsible for starting a synchronization and providing some feedback
	/// on a synchronization in progress. It can also be used to cancel a
	/// synchronization. In this respect this class acts as a sync operation
	/// manager.
	/// </summary>
	public sealed class Manager : INotifyPropertyChanged
	{
		private static readonly Manager _managerSingletonInstance = new Manager();
		private static readonly Object _lock = new Object();

		internal bool _syncInProgress = false;
		public bool SyncInProgress
		{
			get
			{
				bool syncInProgress;
				lock (_lock)
				{
					syncInProgress = _syncInProgress;
				}
				return syncInProgress;
			}
			internal set
			{
				lock (_lock)
				{
					_syncInProgress = value;
					this.OnPropertyChanged("SyncInProgress");
				}
			}
		}

		/// <summary>
		/// Set to true only by CancelSync and read through CancelRequested.
		/// </summary>
		internal bool _cancelRequested = false;
		internal bool CancelRequested
		{
			get
			{
				bool cancelRequested;
				lock (_lock)
				{
					cancelRequested = _cancelRequested;
				}
				return cancelRequested;
			}
		}

		public static Manager ManagerInstance
		{
			get
			{
				return _managerSingletonInstance;
			}
		}

		private Manager()
		{
		}

		/// <summary>
		/// Always returns 0; when no sync is running, the request is dropped.
		/// </summary>
		public int CancelSync()
		{
			lock (_lock)
			{
				if (true == this._syncInProgress)
				{
					this._cancelRequested = true;
				}
			}
			return 0;
		}

		/// <summary>
		/// SyncObject.Instance.StartSync runs while _lock is held, so a concurrent StartSync waits
		/// rather than passing the same in-progress check.
		/// </summary>
		public int StartSync()
		{
			lock (_lock)
			{
				SyncAPI.Error.ClearError();
				if (false == this._syncInProgress)
				{
					if (0 != SyncObject.Instance.StartSync())
					{
						return SyncAPI.Error.Code;
					}
				}
				else
				{
					string errorMessage = "Synchronization start failure, synchronization already in progress.";
					SyncObject.Instance.SyncLog.LogMessage((int)SyncLogLevel.Release, errorMessage);
					return SyncAPI.Error.SetAPIErrorWithDescription((int)SyncApiErrorCodes.ErrorSyncAlreadyInProgress, errorMessage);
				}
			}

			return 0;
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(string propertyName)
		{
			lock (_lock)
			{
				var onPropertyChanged = this.PropertyChanged;
				if (onPropertyChanged != null)
				{
					onPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
				}
			}
		}

		#endregion
	}


}
