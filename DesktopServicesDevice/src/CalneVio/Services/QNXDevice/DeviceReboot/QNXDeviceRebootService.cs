/*
 * Tracks a device through a reboot: DeviceRebootProgress turns counted milliseconds into a
 * remaining time and a fraction done, and QNXDeviceRebootService waits for the device to come
 * back. Initialize locks the device and passes DeviceUpdateEventHandler with the lock, and
 * RebootRequired makes a lost transport expected and a returning one signal m_eventRebootAttached.
 * WaitForDeviceReboot runs RebootMonitorThread on the thread pool to feed the caller's progress
 * delegate. It waits for either the monitor to end or the transport to return, then retries the
 * connection every two seconds. Both threads share m_eventReboot, the monitor's wait handle and
 * m_isCancelled, and the device is unlocked once both are done.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

using CalneVio.Services.Device;

using CalneVio.Services.Common;
using CalneVio.Services.Device.DeviceReboot;
using CalneVio.Services.Device.Events;

namespace CalneVio.Services.QNXDevice.DeviceReboot
{
    /// <summary>
    /// Progress implementation for reboot acton
    /// </summary>
    public class DeviceRebootProgress : IRebootProgressInformation
    {
        /// <summary>
        /// Full expected reboot time in milliseconds, fixed at construction; the monitor thread
        /// derives its tick length from it.
        /// </summary>
        private int _totalMS;
        /// <summary>
        /// Milliseconds counted so far; only AddCurrent raises it, and it may pass _totalMS.
        /// </summary>
        private int _currentMS;

        public DeviceRebootProgress(int totalMS)
        {
            _totalMS = totalMS;
            _currentMS = 0;
        }


        /// <summary>
        /// Lets the monitor thread read the budget, which the progress interface does not expose.
        /// </summary>
        internal int TotalMS
        {
            get { return _totalMS; }
        }
        #region IRebootProgressInformation Members

        /// <summary>
        /// gets the estimated time remaining for the device to reboot
        /// </summary>
        public virtual TimeSpan TimeRemaining
        {
            get
            {
                int current = _currentMS;
                int total = _totalMS;

                // Once more time has been counted than the budget, the remaining time is clamped
                // to zero rather than going negative.
                if (current > total)
                {
                    return new TimeSpan(0);
                }
                else
                {
                    // For example, a total of 60000 and a current of 15000 give 45000 ms, a
                    // TimeSpan of 45 seconds.
                    int timeRemainingMs = total - current;

                    return new TimeSpan(0, 0, 0, 0, timeRemainingMs);
                }
            }
        }

        /// <summary>
        /// Adds the current value to the total
        /// </summary>
        /// <param name="current"></param>
        public void AddCurrent(int current)
        {
            // Called from the monitor thread with one tick length each time a tick passes without
            // the reboot finishing.
            _currentMS += current;
        }
        #endregion

        #region IProgressInformation Members

        /// <summary>
        /// not relavent to this class, always return empty if a description is set
        /// </summary>
        public virtual string Description
        {
            get { return string.Empty; }
            set { }
        }

        /// <summary>
        /// returns the progress percent of the reboot action
        /// </summary>
        public virtual float Progress
        {
            get
            {
                int current = _currentMS;

                // Returning 0 here skips the division, so a zero budget with nothing counted
                // yields 0 rather than NaN.
                if (current == 0)
                {
                    return 0;
                }
                else
                {
                    // A fraction rather than a percentage: 15000 of 60000 gives 0.25, and it goes
                    // above 1 once current passes the total.
                    return (float)current / (float)(_totalMS);
                }
            }
        } 

        /// <summary>
        /// incremental progress is always available
        /// </summary>
        public virtual bool IsIncrementalProgressAvailable
        {
            get { return true; }
        }

        /// <summary>
        /// not relavent to this class, always return empty if a description is set
        /// </summary>
        public virtual string DescriptionSubTask
        {
            get { return string.Empty; }
            set { }
        }

        /// <summary>
        /// not relavent to this class,always return 0
        /// </summary>
        public virtual float ProgressSubTask
        {
            get { return 0; }
        }

        /// <summary>
        /// not relavent to this class, always return false
        /// </summary>
        public virtual bool IsIncrementalProgressSubTaskAvailable
        {
            get { return false; }
        }
        #endregion
    }

    /// <summary>
    /// Device Reboot service used to wait for the device to reboot
    /// from connection
    /// </summary>
    internal partial class QNXDeviceRebootService : InternalDeviceServiceValidator,  IDeviceRebootService
    {
        #region Data Members
        /// <summary>
        /// The device being rebooted; it is locked in Initialize, then reconnected, remounted and
        /// unlocked in WaitForDeviceReboot.
        /// </summary>
        private QNXDeviceInternal m_device;
        /// <summary>
        /// Filled by LockDevice in Initialize and passed back to UnlockDevice in Uninitialize.
        /// </summary>
        private object m_lockCookie;
        /// <summary>
        /// Set near the end of WaitForDeviceReboot; the monitor thread waits on it each tick and
        /// stops as soon as it is signalled.
        /// </summary>
        private EventWaitHandle m_eventReboot;
        /// <summary>
        /// Set by DeviceUpdateEventHandler when a transport returns while a reboot is required; it
        /// is the second handle in the WaitAny of WaitForDeviceReboot.
        /// </summary>
        private EventWaitHandle m_eventRebootAttached;

        /// <summary>
        /// Read by the monitor thread for its tick length and passed to each progress delegate
        /// call.
        /// </summary>
        private DeviceRebootProgress m_progress;

        private Thread m_threadRebootMonitor;

        /// <summary>
        /// While false, a transport removal unlocks the device and a transport addition does not
        /// signal m_eventRebootAttached.
        /// </summary>
        private bool m_rebootRequired;
        /// <summary>
        /// Written by the monitor thread when the progress delegate returns false;
        /// WaitForDeviceReboot only logs it.
        /// </summary>
        private bool m_isCancelled;
        private bool m_rebootInitiated;

        /// <summary>
        /// The caller's delegate, stored by WaitForDeviceReboot before the monitor thread starts;
        /// returning false from it cancels the monitoring.
        /// </summary>
        private HandleProgressDelegate<IRebootProgressInformation> m_progressDelegate;

        #endregion

        #region Destructors

        /// <summary>
        /// Cleans up managed resources.
        /// </summary>
        private void DisposeManagedResources()
        {
            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::~QNXDeviceRebootService:{0}] QNXDeviceRebootService Dispose.", m_device);

            // Unlocks the device if it is still locked; this is the only cleanup done on explicit
            // disposal.
            Uninitialize();
        }
        #endregion

        #region Finalisers

        ~QNXDeviceRebootService()
        {
            // Passing false keeps the finalizer away from the device object, which may already
            // have been finalized; this path only logs.
            Dispose(false);
        }

        /// <summary>
        /// Finalise to clean up unmanaged resources.
        /// </summary>
        private void FinalizeUnmanagedResources()
        {
            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::!QNXDeviceRebootService:{0}] QNXDeviceRebootService Destroyed.", m_device);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// private method to monitor the progress of the device reboot
        /// </summary>
        /// <param name="obj"></param>
        private void RebootMonitorThread(object obj)
        {
            // The manual-reset event created by WaitForDeviceReboot; it is set on every exit path
            // so the waiter can proceed.
            EventWaitHandle handle = obj as EventWaitHandle;

            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::RebootMonitorThread:{0}] Starting RebootMonitor thread.",
                m_device.ToString());

            // The first delegate call happens before any waiting, so a caller that declines at
            // once cancels with zero progress.
            if (m_progressDelegate(m_progress))
            {
                int adjustMS;

                // One tick is a hundredth of the budget, so 120000 ms gives 1200 ms ticks; below
                // 100 ms the integer division yields 0 and each wait returns at once.
                adjustMS= m_progress.TotalMS / 100;

                int count = 0;
                // Runs at most 100 ticks, so the loop ends after roughly the whole budget even if
                // the device never returns.
                do
                {
                    // A signal here means WaitForDeviceReboot has finished its work, and the
                    // remaining ticks are skipped.
                    if (m_eventReboot.WaitOne(adjustMS))
                    {
                        LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::RebootMonitorThread:{0}] The device reboot finished event signal.",
                            m_device.ToString());
                        break;
                    }
                    else
                    {
                        LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::RebootMonitorThread:{0}] The device reboot is progressing.",
                            m_device.ToString());
                        // Progress is counted in ticks, not measured from the device, so it
                        // reports the budget consumed rather than the reboot's real state.
                        m_progress.AddCurrent(adjustMS);

                        if (!m_progressDelegate(m_progress))
                        {
                            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::RebootMonitorThread:{0}] The device reboot progress is cancelled by user.",
                            m_device.ToString());
                            // WaitForDeviceReboot reads this flag after the handle below is set.
                            m_isCancelled = true;
                            break;
                        }
                    }
                    count++;

                }
                while (count < 100);
            }
            else
            {
                LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::RebootMonitorThread:{0}] The device reboot progress is cancelled by user.",
                    m_device.ToString());
            
                m_isCancelled = true;
            }

            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::RebootMonitorThread:{0}] Devcie reboot finished, uninitializing the devcie locker..",
               m_device.ToString());

            // In WaitForDeviceReboot this ends the WaitAny with index 0, stops the connection
            // retries, or satisfies the final WaitOne, depending on how far that method has got.
            handle.Set();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Uninitializes by releasing all resources
        /// </summary>
        private void Uninitialize()
        {
            try
            {
                LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::Uninitialize:{0}]Uninitialize device locker.",
                    m_device.ToString());

                // Checking Locked lets this run more than once, as it can from the
                // transport-removed handler, the end of the wait and Dispose.
                if (m_device.Locked)
                {

                    LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::Uninitialize:{0}]unlock devcie.",
                         m_device.ToString());
                    m_device.UnlockDevice(m_lockCookie);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so neither the wait nor disposal throws because
                // of an unlock problem.
                LogService.Logger.Error(string.Format("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::Uninitialize:{0}]  Error unlocking device", 
                    m_device.ToString()), e);
            }
        }
        #endregion

        #region IDeviceRebootService Members

        /// <summary>
        /// This method is a blocking method which will wait for the device to reboot and returns only when the device rebooted.
        /// </summary>
        public virtual bool WaitForDeviceReboot(HandleProgressDelegate<IRebootProgressInformation> progressDelegate)
        {
            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::WaitForDeviceReboot:{0}] Waiting for device reboot.",
                m_device.ToString());

            // Stored before the work item is queued, because the monitor thread calls it first
            // thing.
            m_progressDelegate = progressDelegate;

            bool ret = false;

            // Manual reset, so once the monitor sets it, the retry loop's WaitOne(2000) and the
            // final WaitOne both keep returning true.
            EventWaitHandle monitorWait = new EventWaitHandle(false, EventResetMode.ManualReset);

            ThreadPool.QueueUserWorkItem(RebootMonitorThread, monitorWait);

            WaitHandle[] handles = new WaitHandle[2];

            handles.SetValue(monitorWait, 0);
            handles.SetValue(m_eventRebootAttached, 1);

            // Index 0 means the monitor ended first, with its budget spent or cancelled, before
            // any transport came back; index 1 means the device reappeared.
            int signaledIndex = EventWaitHandle.WaitAny(handles);

            //the monitor abort wait, the progress thread may have finished for user cancels
            if (1 != signaledIndex)
            {
                string monitorBool;

                if (m_isCancelled)
                    monitorBool = "true";
                else
                    monitorBool = "false";


                LogService.Logger.InfoFormat("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::WaitForDeviceReboot:{0}] Reboot wait aborted.  Cancelled: {1}",
                  m_device.ToString(), monitorBool);

                // Returns false whether the monitor ran out of ticks or was cancelled; the flag
                // only changes the log text.
                return false;
            }

            bool complete = false;
            // Retries the connection until it succeeds or the monitor sets monitorWait, so the
            // retry window is whatever remains of the monitor's budget.
            do
            {
                LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::WaitForDeviceReboot:{0}] InitializeDeviceConnection",
                    m_device.ToString());

                try
                {
                    m_device.InitializeDeviceConnection(true);

                    LogService.Logger.InfoFormat("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::WaitForDeviceReboot:{0}] Device reboot complete.",
                        m_device.ToString());

                    complete = true;
                }
                catch (Exception e)
                {
                    // Exceptions other than DeviceConnectionException, and connection errors other
                    // than the two below, are ignored and retried.
                    DeviceConnectionException ex = e as DeviceConnectionException;

                    if (ex != null)
                    {                        
                        // A device that is still booting reports this code, and the loop keeps
                        // trying.
                        if (ex.ErrorCode == DeviceConnectionErrorCode.DeviceSoftwareUpgradeRequired)
                        {
                            LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::WaitForDeviceReboot:{0}] WaitForDeviceReboot. Device booting.",
                                m_device.ToString());
                        }
                        else if (ex.ErrorCode == DeviceConnectionErrorCode.DeviceSetupRequired)
                        {
                            LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::WaitForDeviceReboot:{0}] WaitForDeviceReboot. Device setup is required - did we just do a factory reset?.",
                                m_device.ToString());
                            // A device that needs setup has booted and answered, so this counts as
                            // a completed reboot.
                            complete = true;
                        }
                    }
                }
            } while (!complete && !monitorWait.WaitOne(2000)); // Wait 2 seconds, or until monitorWait triggers

            try
            {
                // Attempted whether or not the reconnect succeeded; a failure is only logged.
                m_device.MountMassStorage();
            }
            catch (Exception e)
            {
                LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::WaitForDeviceReboot:{0}] Exception occured enabling mass storage. {1}",
                    m_device.ToString(), e);
            }

            if (complete)
            {
                // if we got here then we've reconnected to the device after a succesful reboot
                DeviceModule.EventAggregator.GetEvent<DeviceUpdateEvent>().Publish(
                                    new DeviceUpdateEventData(m_device, DeviceUpdateEventType.DeviceReset));
            }

            // Stops the monitor thread at its next wait instead of letting it run out its
            // remaining ticks.
            m_eventReboot.Set();

            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::WaitForDeviceReboot:{0}] Exiting.", 
                m_device.ToString());

            // Waiting here ensures the monitor thread has made its last delegate call before the
            // device is unlocked and the result returned.
            monitorWait.WaitOne();

            Uninitialize();
            
            return complete;
        }

        /// <summary>
        /// Property to determine if Reboot is initiated yet (once an OS upgrade is issued)
        /// </summary>
        public virtual bool IsRebootInitiated
        {
            get { return m_rebootInitiated; }
        }

        #endregion

        #region Internal Methods

        internal bool IsRebootRequired
        {
            get{return m_rebootRequired;}
        }

        /// <summary>
        /// Returns false, with the error logged, if locking throws; the cookie obtained here is
        /// what Uninitialize uses to unlock.
        /// </summary>
        internal bool Initialize()
        {
            try
            {
                LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::Initialize:{0}] Initialize reboot, lock device.",
                   m_device.ToString());

                m_device.LockDevice(this, new DeviceUpdateEventDelegate(DeviceUpdateEventHandler), ref m_lockCookie);
            }
            catch (Exception e)
            {
                LogService.Logger.Error(string.Format("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::Initialize:{0}]  Error locking device for restore", 
                    m_device.ToString()), e);
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Only sets the flag read by IsRebootInitiated.
        /// </summary>
        internal void RebootInitiated()
        {
            m_rebootInitiated = true;
        }

        /// <summary>
        /// Call before the device goes down: it makes DeviceUpdateEventHandler treat the next
        /// transport loss as expected and the next transport return as the reboot signal.
        /// </summary>
        internal void RebootRequired()
        {
            m_rebootRequired= true;                        
        }

        internal void DeviceUpdateEventHandler(DeviceUpdateEventData update)
        {
            // Events other than the two transport changes are ignored.
            switch (update.updateEvent)
            {
                case DeviceUpdateEventType.TransportRemoved:
                    if (!m_rebootRequired) // If m_rebootRequired is set we're expecting a transport to disappear
                    {
                        LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::DeviceUpdateEventHandler:{0}] User disconnected device, cancelling operation.",
                   m_device.ToString());
                        // An unexpected removal is taken as the user unplugging the device, so it
                        // is unlocked straight away.
                        Uninitialize();
                    }
                    break;
                case DeviceUpdateEventType.TransportAdded:
                    LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::DeviceReboot::QNXDeviceRebootService::DeviceUpdateEventHandler:{0}] Device Transport Added.",
                   m_device.ToString());
                    // If RebootRequired was never called, a returning transport signals nothing,
                    // and WaitForDeviceReboot only ends when the monitor does.
                    if (m_rebootRequired)
                        m_eventRebootAttached.Set();
                    break;
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// A disposing value of true comes from Dispose() and unlocks the device; false comes from
        /// the finalizer and only logs.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeManagedResources();
            }
            else
            {
                this.FinalizeUnmanagedResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this); // Stop destructor from being called.
        }

        #endregion
    }
}
