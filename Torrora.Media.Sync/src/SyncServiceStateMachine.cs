namespace Torrora.Media.Sync
{
	/// <summary>
	/// Tracks whether the sync service is running; every read and write of the state is done under
	/// one lock.
	/// </summary>
	public class SyncServiceStateMachine
	{
		#region Members

		private readonly object _stateChangeLock = new object();
		private SyncServiceState _controllerState = SyncServiceState.None;

		#endregion

		#region Properties and Methods
		
		/// <summary>
		/// This method is designed to avoid using Monitor.TryEnter since this will swallow exceptions
		/// I thought it was better to handle the check to make sure the controller isn't already
		/// started through the controller, as opposed to waiting trying to get the lock which could potentially
		/// take a long time.  It also provides a way for the controller to func as a state manager of sorts.
		/// </summary>
		/// <returns><b>true</b> if the state is updated indicating that the SyncIsStarting, <b>false</b> if the sync has already started </returns>
		public bool AttemptToStart()
		{
			lock (_stateChangeLock)
			{
				// Check and set happen under one lock, so only one caller can win the start.
				if (!IsStarted())
				{
					_controllerState = SyncServiceState.Starting;
					return true;
				}
				return false;
			}
		}

		public bool IsStarted()
		{
			bool result;
			lock (_stateChangeLock)
			{
				// Only Starting and Started count as started; a fresh machine (None) can start.
				result = !(_controllerState == SyncServiceState.Stopped || _controllerState == SyncServiceState.None);
			}
			return result;
		}

		public bool IsStopped()
		{
			bool result;
			lock (_stateChangeLock)
			{
				result = _controllerState == SyncServiceState.Stopped;
			}
			return result;
		}

		public void SetServiceStarting()
		{
			lock (_stateChangeLock)
			{
				// Moves only from None; Stopped is not changed here.
				if (_controllerState == SyncServiceState.None)
				{
					_controllerState = SyncServiceState.Starting;
				}
			}
		}

		public void SetStopped()
		{
			lock (_stateChangeLock)
			{
				_controllerState = SyncServiceState.Stopped;
			}
		}

		#endregion
	}
}
