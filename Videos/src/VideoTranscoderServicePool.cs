namespace Videos
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    using Torrora.Application.Logging;
    using Torrora.Application.Utilities.Constants;
    using Torrora.Common.Utilities;
    using Torrora.Media.Videos.Interface;
    /// <summary> Provides thread-safe access to an ordered deque of VideoTranscoder services. </summary>
    public class VideoTranscoderServicePool : DisposableBase, IVideoTranscoderServicePool
    {
        private const int TranscoderRetryCount = 4;

        #region Singleton

        /// <summary>
        /// Idle services in first-in first-out order; a service is always either here or in
        /// _checkedOutInstances, never both.
        /// </summary>
        private readonly Queue<Torrora.Media.Videos.Interface.IVideoTranscoder> _availableInstances = new Queue<Torrora.Media.Videos.Interface.IVideoTranscoder>();
        private readonly List<Torrora.Media.Videos.Interface.IVideoTranscoder> _checkedOutInstances = new List<Torrora.Media.Videos.Interface.IVideoTranscoder>();
        private readonly object _instanceManagementLock = new object();

        /// <summary> Gets the singleton instance of the VideoTranscoderServicePool class. </summary>
        public static IVideoTranscoderServicePool Instance
        {
            // Callers must call Initialize with a factory before acquiring; until then no worker
            // process is started and the factory is null.
            get { return _instance; }
        }

        private static readonly IVideoTranscoderServicePool _instance = new VideoTranscoderServicePool();

        #endregion Singleton

        private IVideoTranscoderServiceFactory _videoTranscoderFactory;

        private VideoWorkerProcess _videoWorkerProcess;

        /// <summary> Initializes the instance. </summary>
        /// <param name="videoTranscoderFactory">The videoTranscoderFactory.</param>
        public void Initialize(IVideoTranscoderServiceFactory videoTranscoderFactory)
        {
            this._videoTranscoderFactory = videoTranscoderFactory;
            this.Initialize();
        }

        /// <summary> Acquires a VideoTranscoder from the available pool. </summary>
        public Torrora.Media.Videos.Interface.IVideoTranscoder AcquireVideoTranscoderService()
        {
            Torrora.Media.Videos.Interface.IVideoTranscoder transcoder;
            
            while (true)
            {
                int availableCount;

                // The count and the dequeue happen under separate locks, so another thread may
                // empty the queue in between; the dequeue rechecks the count before taking one.
                lock (this._instanceManagementLock)
                {
                    //obtain the number of available instances in a thread-safe manner
                    availableCount = this._availableInstances.Count;
                }

                //if no transcoder is available, get one
                if (availableCount == 0)
                {
                    // Creation takes place outside the lock because it may start the worker, sleep
                    // and retry, which can take seconds.
                    transcoder = this.GetNewVideoTranscoderService();
                    break;
                }

                //otherwise, get an available transcoder from the queue in a thread-safe manner
                lock (this._instanceManagementLock)
                {
                    // Each dequeued service is probed before use; a dead service is disposed and
                    // not returned to the queue.
                    if (this._availableInstances.Count == 0)
                    {
                        continue;
                    }

                    transcoder = this._availableInstances.Dequeue();
                }
                
                //test whether the transcoder is able to communicate with the transcoding worker service
                if (transcoder.IsAvailable())
                {
                    //it worked, so break from checking for an available transcoder
                    break;
                }

                //otherwise, dispose of the old transcoder because it can't communicate, and loop around 
                //twice (once to check for an available transcoder, and once to get a new one if none 
                //throughout the first iteration have been available)
                if (transcoder is IDisposable)
                {
                    ((IDisposable)transcoder).Dispose();
                }
            }

            //add the checked out instance to the list that's available for resets, and return the checked out instance
            lock (this._instanceManagementLock)
            {
                this._checkedOutInstances.Add(transcoder);
            }
            return transcoder;
        }

        /// <summary>
        /// Checks the supplied VideoTranscoder back into the available pool.
        /// </summary>
        /// <param name="instance">The VideoTranscoder to check back into the available pool.</param>
        public void ReleaseVideoTranscoderService(Torrora.Media.Videos.Interface.IVideoTranscoder instance)
        {
            lock (this._instanceManagementLock)
            {
                // Releasing a service that is not checked out, for example after a Reset cleared
                // the lists or a second release, does nothing and drops it.
                if (this._checkedOutInstances.Contains(instance))
                {
                    this._checkedOutInstances.Remove(instance);
                    this._availableInstances.Enqueue(instance);
                }
            }
        }

        /// <summary>
        /// if unable to get the lock, the reset wil not attempt. 
        /// </summary>
        public void Reset()
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG, "Resetting Transcoder");

            bool lockTaken = false;
            try
            {
                // A reset only happens when the lock is free at once, so concurrent failures on
                // several threads lead to one reset instead of a queue of resets.
                if (Monitor.TryEnter(this._instanceManagementLock))
                {
                    lockTaken = true;
                    // Runs under the lock, so acquire and release calls wait until the old
                    // services are disposed and a new worker is started.
                    this.Uninitialize();
                    this.Initialize();
                }
            }
            catch (TimeoutException timeoutException)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(timeoutException, LogConstants.LOG_ID_ALWAYS_LOG);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this._instanceManagementLock);
                }
            }
        }

        /// <summary> Gets a new instance of the VideoTranscoder type. </summary>
        private Torrora.Media.Videos.Interface.IVideoTranscoder GetNewVideoTranscoderService()
        {
            Torrora.Media.Videos.Interface.IVideoTranscoder transcoderService = null;

            // Tries up to 4 times, resetting the pool and waiting 500 ms after each failure; the
            // fourth failure throws instead of returning null.
            for (int attempt = 1; attempt <= TranscoderRetryCount; attempt++)
            {
                try
                {
                    transcoderService = this.GetInitializedTranscoderService();
                }
                catch (VideoTranscoderServicePoolException exception)
                {
                    string message = attempt == TranscoderRetryCount
                        ? "Failed to acquire transcoder service for last time; Reset and rethrow."
                        : "Failed to acquire transcoder service; may have been caused by a previous task.  Trying again.";
                    LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_ALWAYS_LOG);
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.Transcoder.AcquireVideoTranscoderServiceFailed, message);
                    Reset();
                    // Gives the restarted worker process time to open its pipe before the next
                    // attempt.
                    Thread.Sleep(500);

                    if (attempt == TranscoderRetryCount)
                    {
                        // Thrown as the non-pool VideoTranscoderException so callers such as
                        // GetVideoInfo stop retrying.
                        throw new VideoTranscoderException(string.Format("Failed to acquire transcoder service.  Attempts: {0}", attempt));
                    }
                    continue;
                }
                break;
            }

            return transcoderService;
        }

        /// <summary> Gets a new instance of the VideoTranscoder, initialized, ready for use. </summary>
        private Torrora.Media.Videos.Interface.IVideoTranscoder GetInitializedTranscoderService()
        {
            Torrora.Media.Videos.Interface.IVideoTranscoder transcoderService = this._videoTranscoderFactory.GetVideoTranscoder();

            transcoderService.Initialize();

            return transcoderService;
        }

        private void Initialize()
        {
            // Once disposed, a Reset must not start a new worker process.
            if (this.IsDisposed)
            {
                return;
            }

            this._videoWorkerProcess = new VideoWorkerProcess();
            this._videoWorkerProcess.Start();
        }

        public VideoTranscoderServicePool()
        { }

        #region Dispose pattern

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Uninitialize();
            }

            base.Dispose(disposing);
        }

        private void Uninitialize()
        {
            if (this.IsDisposed)
            {
                return;
            }

            //make copies of the current available and checked out transcoders in the deque
            Queue<Torrora.Media.Videos.Interface.IVideoTranscoder> availableTranscoders;
            List<Torrora.Media.Videos.Interface.IVideoTranscoder> checkedOutTranscoders;

            lock (this._instanceManagementLock)
            {
                // Both collections are copied and cleared under the lock, so services are disposed
                // outside it and later releases of them are ignored.
                availableTranscoders = new Queue<Torrora.Media.Videos.Interface.IVideoTranscoder>(this._availableInstances);
                checkedOutTranscoders = new List<Torrora.Media.Videos.Interface.IVideoTranscoder>(this._checkedOutInstances);

                this._availableInstances.Clear();
                this._checkedOutInstances.Clear();
            }

            foreach (Torrora.Media.Videos.Interface.IVideoTranscoder transcoderService in availableTranscoders)
            {
                if (transcoderService is IDisposable)
                {
                    ((IDisposable)transcoderService).Dispose();
                }
            }

            foreach (Torrora.Media.Videos.Interface.IVideoTranscoder transcoderService in checkedOutTranscoders)
            {
                if (transcoderService is IDisposable)
                {
                    ((IDisposable)transcoderService).Dispose();
                }
            }

            // Stop is called on the VideoWorkerProcess type, not on this instance, before the
            // instance is disposed.
            VideoWorkerProcess.Stop();
            this._videoWorkerProcess.Dispose();
        }

        #endregion Dispose pattern
    }

    /// <summary>
    /// Marker exception. Implies that the VideoTranscode may be caused by the transcoder being occupied.
    /// </summary>
    internal abstract class VideoTranscoderServicePoolException : Exception
    {
        protected VideoTranscoderServicePoolException(string message)
            : base(message)
        {
        }

        protected VideoTranscoderServicePoolException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
