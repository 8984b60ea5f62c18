/*
 * Runs the transcoder as a separate worker executable and coordinates with it through named system
 * events. Start launches the executable beside the entry assembly and blocks until the worker
 * signals initialization. Stop sets a termination event, and TerminateAll sets it and then kills
 * every process with the worker's name. Disposing sets termination and releases the process handle
 * without killing the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using CalneVio.Common.Utils;

namespace Videos
{
    public class VideoWorkerProcess : DisposableBase
    {
        private Process _process;

        public void Start()
        {
            // Get the path of the worker process
            string workerPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Torrora.Transcoder");

            // Start the process
            _process = new Process();
            _process.StartInfo.UseShellExecute = false;
            _process.StartInfo.FileName = workerPath;
            _process.StartInfo.CreateNoWindow = true;
            _process.Start();

            // Wait for the process to startup the transcoder server
            using (EventWaitHandle initEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "Torrora.Transcoder.InitializationEvent"))
            {
                // The initialization event is auto-reset, so one successful wait consumes the
                // signal. If no signal arrives within 30,000 ms (30 seconds), Start throws, and
                // the launched process stays running and referenced by _process.
                if (!initEvent.WaitOne(30000))
                {
                    throw new TimeoutException("Timed out waiting for worker process to start");
                }
            }
        }

        public static void Stop()
        {
            // Manual-reset, so the event stays signaled after Set instead of clearing once a
            // single waiter is released.
            EventWaitHandle terminateEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Torrora.Transcoder.TerminationEvent");
            terminateEvent.Set();
        }

        public static void TerminateAll()
        {
            Stop();

            using (DisposableList<Process> processes = ProcessHelper.GetProcessesByName("Torrora.Transcoder"))
            {
                foreach (Process process in processes)
                {
                    // A failure to kill one process is logged, and the loop continues with the
                    // remaining processes.
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception ex)
                    {
                        LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_VIDEO_TRANSCODER_FACTORY);
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();

                if(_process!=null)
                {
                    _process.Dispose();
                }
            }

            // Make sure that base class dispose happens last
            base.Dispose(disposing);
        }
    }
}
