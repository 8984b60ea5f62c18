/*
 * Runs device tasks one after another on a single named worker thread. A singleton WorkManager
 * wraps each action in a private DeviceWork record with a formatted description, then queues it on
 * a QueueWorkThread. The worker thread hands each record to handleWork, which logs, runs the
 * action and logs again. Callers call Start, queue or remove work, then call RequestStop followed
 * by WaitForStop.
 */
using Torrora.Common.Utilities;
using System;

namespace CalneVio.Services.DeviceManager
{
    internal class WorkManager
    {
        /// <summary>
        /// The instance is created eagerly when the type is first used, so all callers share one
        /// queue and one worker.
        /// </summary>
        private static readonly WorkManager instance = new WorkManager();

        private QueueWorkThread<DeviceWork> _queueWork;


        private WorkManager()
        {
            _queueWork = new QueueWorkThread<DeviceWork>("DeviceWorkManager Worker", handleWork);
        }

        public static WorkManager Instance { get { return instance; } }

        /// <summary>
        /// The try/catch makes sure an exception thrown by a task is logged with its description
        /// and does not leave this method, so it cannot escape into the worker thread.
        /// </summary>
        private void handleWork(DeviceWork work)
        {
            LogService.Logger.DebugFormat("DeviceManager Staring Work Task: \"{0}\"", work.Description);

            // Handle Exception in Task
            try
            {
                work.Work();
            }
            catch (Exception e)
            {
                LogService.Logger.Error(string.Format("Unhandled exception.  Task: {0} Exception: {1}", work.Description, e));
            }

            LogService.Logger.DebugFormat("DeviceManager Finished Work Task: \"{0}\"", work.Description);
        }

        public void Start()
        {
            _queueWork.Start();
        }


         public void QueueWork(Device device, string description, Action action)
        {
            _queueWork.QueueWork(new DeviceWork(device, description, action));
        }

         public void QueueWork(string description, Action action)
         {
             _queueWork.QueueWork(new DeviceWork(description, action));
         }

        /// <summary>
        /// The queue item is dropped only when device.Equals reports a match. The device must not
        /// be null, because Equals is called on it.
        /// </summary>
        public void RemoveWork(Device device)
        {
            _queueWork.RemoveWork(work => device.Equals(work.Device));
        }

        /// <summary>
        /// Only signals the worker, and returns straight away.
        /// </summary>
        public void RequestStop()
        {
            LogService.Logger.DebugFormat("DeviceWorkManager Stop Requested");
            _queueWork.SignalToStop();
        }

        /// <summary>
        /// The final log line is written only after Stop returns.
        /// </summary>
        public void WaitForStop()
        {
            LogService.Logger.DebugFormat("DeviceWorkManager Wait For Stop");
            _queueWork.Stop();
            LogService.Logger.DebugFormat("DeviceWorkManager Finished");
        }

        private class DeviceWork
        {
            public DeviceWork(Device device, string description, Action action)
            {
                Work = action;
                this.Device = device;
                // The device is formatted with its ToString. For example, a description of "Sync"
                // gives "[<device>:Sync]".
                Description = string.Format("[{0}:{1}]", device, description);
            }

            public DeviceWork(string description, Action action)
            {
                Work = action;
                Device = null;
                // For example, "Sync" becomes "[Sync]". Items queued this way have a null Device,
                // so RemoveWork never matches them.
                Description = string.Format("[{0}]", description);
            }

            public string Description { get; private set; }
            public Action Work { get; private set; }
            public Device Device { get; private set; }
        }
    }
}
