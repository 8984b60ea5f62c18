/*
 * Manages one device's modem connection under a Started/Stopped state. Start arms a one-shot timer
 * whose callback runs CheckDeviceModemState, and RequestConnection creates, connects and stores a
 * DataModemConnection. When that connection reports loss through ModemDisconnectedHandler, or Stop
 * is asked to disconnect, the connection is handed to a background disconnect task and the field
 * is cleared. m_lock guards the state, connection and task fields, and m_connectionChangedDelegate
 * is called after the lock is released whenever the stored connection is set or cleared.
 */
using System;
using System.Collections.Generic;

using System.Threading;

using CalneVio.Services.Tasks;

namespace CalneVio.Services.Device.DataModem
{
	internal partial class DeviceModemController : IDisposable
	{
		/// <summary>
		/// Started allows connection requests and timer re-arming; Stopped is the initial state.
		/// </summary>
		private enum State
		{
			Started,
			Stopped
		};

		public DeviceModemController(DeviceInternal device, ModemConnectionUpdatedDelegate connectionChangedDelegate)
		{
			m_device = device;

			m_connectionChangedDelegate = connectionChangedDelegate;

			// The single-argument Timer constructor leaves the timer disarmed, so nothing fires
			// until Start calls Change.
			this.m_timer = new Timer(new TimerCallback(this.ModemTimerCallback));

			this.m_lock = new Object();

			this.m_connection = null;

			m_state = State.Stopped;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				DestructorFunction();
			}
			else
			{
				DestructorFunction();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Order matters: stop without disconnecting, disarm the timer and wait for any running
		/// callback, wait for a pending disconnect task, then dispose whatever connection is still
		/// held.
		/// </summary>
		private void DestructorFunction()
		{
			EventWaitHandle eventWaitHandle = null;

			// Passing false leaves a live connection in m_connection, so the last block below
			// disposes it directly instead of queueing a disconnect task.
			Stop(false);

			if (this.m_timer != null)
			{
				eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);

				// Disarming first prevents new callbacks; Dispose(WaitHandle) signals the handle
				// only after callbacks already running have finished, so WaitOne blocks until
				// then.
				this.m_timer.Change(Timeout.Infinite, Timeout.Infinite);
				this.m_timer.Dispose(eventWaitHandle);
				eventWaitHandle.WaitOne();
				this.m_timer = null;
			}

			if (this.m_taskDisconnectModem != null)
			{
				LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DataModem::DeviceModemController::!DeviceModemController|{0}] Waiting for modem disconnect task to complete.", m_device.Uid);
				this.m_taskDisconnectModem.IsEndedWait();
				this.m_taskDisconnectModem = null;
			}

			if (this.m_connection != null)
			{
				// The connection is disposed only if its runtime type implements IDisposable.
				IDisposable disposableConnection = m_connection as IDisposable;
				if (disposableConnection != null)
				{
					disposableConnection.Dispose();
				}
				this.m_connection = null;
			}
		}

		/// <summary>
		/// Request a connection using the supplied <see cref="IDataModemConnectionProfile"/>.
		/// A new <see cref="DataModemConnection"/> object is created and the connection is established
		/// only when we need it.
		/// </summary>
		/// <param name="profile"></param>
		/// <returns></returns>
		public IDataModemConnection RequestConnection(IDataModemConnectionProfile profile, IDataModemConnectionEventNotify connectionEventHandler, EventHandler<ConnectionEventArgs> eventHandlerConnection)
		{
			DataModemConnection connection = null;

			// The shared native connection manager must exist before any device can connect; this
			// check runs before taking the lock and throws rather than returning.
			if (!DataModemController.IsValid)
			{
				LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::DataModem::DeviceModemController::RequestConnection|{0}] DataModem controller not valid.", m_device.Uid);
				throw new DataModemException("DataModem manager not initialized", DataModemErrorCode.ConnectionManagerNotInitialized);
			}

			connection = null;

			lock (m_lock)
			{
				if (CurrentState == State.Stopped)
				{
					LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::DataModem::DeviceModemController::RequestConnection|{0}] DeviceModem controller is stopped.", m_device.Uid);
					throw new DataModemException("DataModem controller not running", DataModemErrorCode.ControllerNotRunning);
				}
				// A disconnect from a previous connection must finish before a new one starts;
				// this wait holds m_lock, so Stop, ModemDisconnectedHandler and the Connection
				// getter block meanwhile.
				if (this.m_taskDisconnectModem != null)
				{
					LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DataModem::DeviceModemController::RequestConnection|{0}] Waiting for modem disconnect task to complete.", m_device.Uid);

					this.m_taskDisconnectModem.IsEndedWait();
					this.m_taskDisconnectModem = null;
				}

				CheckDeviceModemState();

				LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DataModem::DeviceModemController::RequestConnection|{0}] Requesting DataModem connection.", m_device.Uid);
				// One connection per device: a second request without an intervening disconnect
				// throws.
				if (this.m_connection != null)
				{
					LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::DataModem::DeviceModemController::RequestConnection|{0}] DataModem connection still established.", m_device.Uid);
					throw new DataModemException("Connection still established", DataModemErrorCode.ConnectionStillEstablished);
				}
				// Passing ModemDisconnectedHandler lets the connection call back into this
				// controller when the link drops.
				connection = new DataModemConnection(m_device, ModemDisconnectedHandler);
				connection.Connect(profile, connectionEventHandler, eventHandlerConnection);

				// Stored only after Connect returns, so if Connect throws, m_connection stays null
				// and no change notification is sent.
				this.m_connection = connection;
			}

			// Listeners are told after the lock is released, when m_connection already holds the
			// new connection.
			m_connectionChangedDelegate();

			return connection;
		}

		public IDataModemConnection Connection
		{
			get
			{
				IDataModemConnection connection = null;
				// Taking the lock keeps this read ordered with the writers in RequestConnection,
				// Stop and ModemDisconnectedHandler.
				lock (m_lock)
				{
					connection = this.m_connection;
				}

				return connection;
			}
		}

		/// <summary>
		/// Give the <see cref="DeviceModemController"/> a callback delegate to denote that the modem has been
		/// disconnected.
		/// </summary>
		public void ModemDisconnectedHandler()
		{
			// close this m_connection since it is dead already
			if (this.m_connection != null)
			{
				lock (m_lock)
				{
					// A queued disconnect means this call is a repeat; it returns without
					// notifying listeners.
					if (this.m_taskDisconnectModem != null)
					{
						LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::DataModem::DeviceModemController::ModemDisconnectedHandler|{0}] Modem disconnect task in progress.", m_device.Uid);
						return;
					}

					LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DataModem::DeviceModemController::ModemDisconnectedHandler|{0}] DataModem disconnected.", m_device.Uid);
					// Queue up background task to disconnect modem
					this.m_taskDisconnectModem = ModemTask.CreateTaskModemDisconnect((DataModemConnection)this.m_connection);
					this.m_connection = null;

					// restart timer if we're still running
					if (CurrentState == State.Started)
					{
						// Re-arms the timer as one-shot: CheckDeviceModemState runs once more
						// after c_timerperiod, 5000 ms.
						this.m_timer.Change(c_timerperiod, Timeout.Infinite);
					}
				}

				m_connectionChangedDelegate();
			}
		}

		/// <summary>
		/// Starts the <see cref="DeviceModemController"/> which will
		/// start the management of the modem.
		/// </summary>
		public void Start()
		{
			LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DataModem::DeviceModemController::Start|{0}] Starting DeviceModem controller.", m_device.Uid);

			// Unlike RequestConnection, Start only logs and returns instead of throwing.
			if (!DataModemController.IsValid)
			{
				LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::DataModem::DeviceModemController::Start|{0}] DataModem controller not valid.", m_device.Uid);
				return;
			}

			lock (m_lock)
			{
				if (CurrentState == State.Started)
				{
					LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::DataModem::DeviceModemController::Start|{0}] DeviceModem controller already started.", m_device.Uid);
					return;
				}

				CurrentState = State.Started;
				// Trigger the manager
				this.m_timer.Change(0, Timeout.Infinite);
			}
		}

		/// <summary>
		/// Stops the <see cref="DeviceModemController"/>.
		/// </summary>
		/// <param name="disconnectDevice"></param>
		public void Stop(bool disconnectDevice)
		{
			LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DataModem::DeviceModemController::Stop|{0}] Stopping DeviceModem controller.", m_device.Uid);

			if (!DataModemController.IsValid)
			{
				LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::DataModem::DeviceModemController::Stop|{0}] DataModem controller not valid.", m_device.Uid);
				return;
			}

			lock (m_lock)
			{
				if (CurrentState == State.Stopped)
				{
					return;
				}

				CurrentState = State.Stopped;

				// -1 equals Timeout.Infinite, so this disarms the timer; a callback already
				// running is not waited for here.
				this.m_timer.Change(-1, -1);

				// With disconnectDevice false the connection stays held and no notification is
				// sent, yet RequestConnection throws until Start is called again.
				if (!disconnectDevice)
				{
					return;
				}

				if (this.m_connection == null)
				{
					return;
				}

				LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DataModem::DeviceModemController::Stop|{0}] Disconnecting device", m_device.Uid);
				// DestructorFunction or the next RequestConnection waits for this task before
				// continuing.
				this.m_taskDisconnectModem = ModemTask.CreateTaskModemDisconnect((DataModemConnection)this.m_connection);

				this.m_connection = null;
			}

			// Reached only when a connection was actually handed off for disconnect.
			m_connectionChangedDelegate();
		}

		/// <summary>
		/// The callback used from the timer to make sure that the
		/// the modem is managed and stays alive.
		/// </summary>
		/// <param name="state"></param>
		private void ModemTimerCallback(Object state)
		{
			// Runs on a thread-pool thread, once per arming of the timer.
			CheckDeviceModemState();
		}

		/// <summary>
		/// State of the controller.
		/// </summary>
		private State CurrentState { get { return m_state; } set { m_state = value; } }

		/// <summary>
		/// Milliseconds before the timer fires again after a disconnect.
		/// </summary>
		private static uint c_timerperiod = 5000;

		private DeviceInternal m_device;

		private Boolean m_isStarted;
		private State m_state;
		private Timer m_timer;
		private Object m_lock;
		/// <summary>
		/// Pending background disconnect; stays set until RequestConnection or DestructorFunction
		/// has waited on it.
		/// </summary>
		private Task m_taskDisconnectModem;

		// Connection to the modem
		private IDataModemConnection m_connection;

		// Callback to notify of connection changes
		private ModemConnectionUpdatedDelegate m_connectionChangedDelegate;
	}
}
