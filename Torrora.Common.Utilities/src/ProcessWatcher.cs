using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Timers;
using Torrora.Common.Utilities.Events;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// Class that provides notification when a process starts and/or exits.
    /// Process names can be constructed in any case; internally they're normalized.
    /// Process names can be constructed with or without a .exe at the end; internally the .exe is removed.
    /// </summary>
    public sealed class ProcessWatcher : DisposableBase, IProcessWatcher
    {
        /// <summary>
        /// The interval that is used to check the list of running processes.
        /// If changing this value is absolutely required, it can be only be changed BEFORE any ProcessWatcher
        /// instances are created.
        /// Once a ProcessWatcher instance is created, changing the value has no effect.
        /// </summary>
        private static int __timerIntervalMillis = 30000;

        /// <summary>
        /// One lock guards both maps and every watcher's running flag, so a name always sits in
        /// exactly one of the two maps.
        /// </summary>
        private static readonly object __staticLock = new object();
        /// <summary>
        /// Keys are normalized names, so each process name has at most one watcher at a time.
        /// </summary>
        private static readonly Dictionary<string, ProcessWatcher> __running = InitDictionary();
        private static readonly Dictionary<string, ProcessWatcher> __notRunning = InitDictionary();
        /// <summary>
        /// Static fields initialize in order, so the maps exist before the timer can fire and read
        /// them.
        /// </summary>
        private static readonly Timer __timer = InitTimer();

        private bool _isRunning;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessWatcher"/> class.
        /// </summary>
        /// <param name="appName">
        /// The application name to watch for.
        /// The string is normalized and processed to remove the exe if it exists.
        /// </param>
        public ProcessWatcher(string appName)
        {
            // Normalizing first makes "Notepad.exe" and "NOTEPAD" the same key, so the duplicate
            // check below catches both.
            ProcessName = NormalizeAppName(appName);
            lock (__staticLock)
            {
                // A second watcher for the same name throws here instead of replacing the first
                // one's registration.
                if (__running.ContainsKey(ProcessName) || __notRunning.ContainsKey(ProcessName))
                {
                    throw new InvalidOperationException("The process is already being watched");
                }

                __notRunning.Add(ProcessName, this);
                // Restarts the shared timer in case Dispose stopped it when the last watcher went
                // away.
                __timer.Start();
            }

            // Runs the first scan at once, so IsRunning and Started reflect the current state
            // without waiting a full interval.
            CheckRunningApps();
        }

        private string ProcessName { get; set; }

        /// <summary>The watcher of the application: the one already watching it, else a new one.</summary>
        public static ProcessWatcher ProcessWatcherForApp(string appName)
        {
            lock (__staticLock)
            {
                string processName = NormalizeAppName(appName);
                ProcessWatcher watcher;
                if (__running.TryGetValue(processName, out watcher) || __notRunning.TryGetValue(processName, out watcher))
                {
                    return watcher;
                }
                return new ProcessWatcher(appName);
            }
        }
        #region IProcessWatcher Members

        #region Events

        public event EventHandler Started;
        public event EventHandler Terminated;

        #endregion // Events

        #region Properties

        /// <summary>
        /// Started fires only on a false-to-true change and Terminated only on true-to-false, so
        /// repeated scans raise nothing.
        /// </summary>
        public bool IsRunning
        {
            get { return _isRunning; }
            private set
            {
                //Track if we need to raise the events below - we don't want to do that inside
                //the static lock and can't afford another lock so track them locally.
                bool raiseStarted;
                bool raiseTerminated;

                //Lock down the static object - it's the only thing that can support locking if we need more than one instance
                lock (__staticLock)
                {
                    //Raise started if so required
                    raiseStarted = value && !_isRunning;
                    //Raise terminated if so required
                    raiseTerminated = !value && _isRunning;
                    //Update stored value to new value
                    _isRunning = value;
                }

                //If required to raise started then do so - outside static lock
                if (raiseStarted)
                {
                    // Handlers run outside the lock, so a handler can create or dispose watchers
                    // without deadlocking on the static lock.
                    Eventer.Raise(this, Started);
                }
                //If required to raise terminated then do so - outside static lock
                if (raiseTerminated)
                {
                    Eventer.Raise(this, Terminated);
                }
            }
        }

        #endregion // Properties

        #endregion

        #region Static methods

        private static Dictionary<string, ProcessWatcher> InitDictionary()
        {
            return new Dictionary<string, ProcessWatcher>();
        }

        /// <summary>
        /// The interval is read once here, so changing __timerIntervalMillis after the type is
        /// first used has no effect.
        /// </summary>
        private static Timer InitTimer()
        {
            Timer timer = new Timer();
            timer.Elapsed += OnTimerElapsed;
            timer.Interval = __timerIntervalMillis;
            timer.Enabled = true;
            return timer;
        }

        /// <summary>
        /// Strips only a trailing ".exe" in any case, then upper-cases; for example "App.EXE"
        /// becomes "APP". A null name throws.
        /// </summary>
        private static string NormalizeAppName(string appName)
        {
            if (appName.ToLowerInvariant().EndsWith(".exe"))
            {
                int periodIndex = appName.LastIndexOf('.');
                appName = appName.Substring(0, periodIndex);
            }

            return appName.ToUpperInvariant();
        }

        private static void CheckRunningApps()
        {
            // The process snapshot is taken before locking, so the slow system call does not block
            // other watchers.
            using (DisposableList<Process> processes = new DisposableList<Process>(Process.GetProcesses()))
            {
                List<ProcessWatcher> running;
                List<ProcessWatcher> notRunning;
                //Lock so that the process list scan and update happen in a thread-safe manner
                lock (__staticLock)
                {
                    //Build map of process name to running Process instances
                    Dictionary<string, Process> runningProcesses = GetDictionaryFromProcessList(processes);

                    //Track all processes that have changed since the last time we were here
                    List<ProcessWatcher> notRunningToRunning = new List<ProcessWatcher>();
                    // Changes are collected first and applied after both loops, because a
                    // Dictionary cannot be changed while it is being enumerated.
                    List<ProcessWatcher> runningToNotRunning = new List<ProcessWatcher>();

                    //Find all processes that are no longer running 
                    foreach (KeyValuePair<string, ProcessWatcher> pair in __running)
                    {
                        if (!runningProcesses.ContainsKey(pair.Key))
                        {
                            runningToNotRunning.Add(pair.Value);
                        }
                    }

                    //Find all processes that are running now but not before
                    foreach (KeyValuePair<string, ProcessWatcher> pair in __notRunning)
                    {
                        if (runningProcesses.ContainsKey(pair.Key))
                        {
                            notRunningToRunning.Add(pair.Value);
                        }
                    }

                    //Ensure no running->notRunning processes are not in the running list or notRunning lists
                    foreach (ProcessWatcher watcher in runningToNotRunning)
                    {
                        __running.Remove(watcher.ProcessName);
                        __notRunning.Add(watcher.ProcessName, watcher);
                    }
                    //Ensure no notRunning->running processes are not in the notRunning list or running list
                    foreach (ProcessWatcher watcher in notRunningToRunning)
                    {
                        __notRunning.Remove(watcher.ProcessName);
                        __running.Add(watcher.ProcessName, watcher);
                    }
                    running = new List<ProcessWatcher>(__running.Values);
                    notRunning = new List<ProcessWatcher>(__notRunning.Values);
                    //No further processing under lock, all further code is safe and can be done outside the lock
                }

                //Update all watchers that are running to being running (dispatch events if necessary)
                // Every watcher is set on every scan; the setter's change check keeps events to
                // real transitions only.
                foreach (ProcessWatcher watcher in running)
                {
                    watcher.IsRunning = true;
                }                
                //Update all watchers that are not running to not running (dispatch events if necessary)
                foreach (ProcessWatcher watcher in notRunning)
                {
                    watcher.IsRunning = false;
                }
            }
        }

        private static Dictionary<string, Process> GetDictionaryFromProcessList(DisposableList<Process> processes)
        {
            Dictionary<string, Process> dictionary = new Dictionary<string, Process>();
            foreach (Process process in processes)
            {
                string processName = NormalizeAppName(process.ProcessName);
                // The indexer is used because several processes can share one name; whichever
                // comes last wins, which is fine since only the key matters.
                dictionary[processName] = process;
            }

            return dictionary;
        }

        /// <summary>
        /// Runs on a thread-pool thread, so a scan can overlap a constructor's scan; the lock keeps
        /// the maps consistent.
        /// </summary>
        private static void OnTimerElapsed(object source, EventArgs e)
        {
            CheckRunningApps();
        }

        #endregion // Static methods

        #region Object lifecycle

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (__staticLock)
                {
                    __running.Remove(ProcessName);
                    __notRunning.Remove(ProcessName);

                    bool mustStopTimer = true;
                    // The timer stops only when no watchers remain in either map.
                    if (__running.Count > 0 || __notRunning.Count > 0)
                    {
                        mustStopTimer = false;
                    }

                    if (mustStopTimer)
                    {
                        __timer.Stop();
                    }
                }
            }

            base.Dispose(disposing);
        }

        #endregion // Object lifecycle
    }

    public class ProcessWatcherLoadFailedException : Exception
    {
        #region Object lifecycle

        public ProcessWatcherLoadFailedException(Exception innerException)
            : base("ProcessWatcher failed to load", innerException)
        {
        }

        #endregion // Object lifecycle
    }
}
