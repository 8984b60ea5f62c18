using System;
using System.Threading;

namespace Torrora.Common.Utilities.Events
{
    /// <summary>
    /// PeriodInMs must be positive unless ThrottlingDisabled is set. IdlePeriodInMs must exceed the
    /// period when FireImmediatelyWhenIdle is used.
    /// </summary>
    public class EventThrottlerOptions
    {
        public EventThrottlerFlags Flags { get; set; }
        public int PeriodInMs { get; set; }
        public int InitialCount { get; set; }
        public int IdlePeriodInMs { get; set; }
        public Predicate<object> SenderFilter { get; set; }
    }

    /// <summary>
    /// A one-shot timer on its own thread. Each Start arms one wait of _periodInMs, after which
    /// Elapsed is raised. Stop abandons the current wait.
    /// </summary>
    internal class EventThrottlerTimer : DisposableBase
    {
        private readonly int _periodInMs;
        private readonly Thread _workerThread;
        private readonly AutoResetEvent _cancelTimerEvent;
        private readonly AutoResetEvent _startTimerEvent;
        private readonly ManualResetEvent _shutDownThreadEvent;

        public EventThrottlerTimer(int periodInMs, string debugName)
        {
            _cancelTimerEvent = new AutoResetEvent(false);
            _startTimerEvent = new AutoResetEvent(false);
            _shutDownThreadEvent = new ManualResetEvent(false);

            _periodInMs = periodInMs;
            _workerThread = new Thread(Worker);
            _workerThread.Name = "EventThrottler (" + debugName + ")";
            _workerThread.Start();
        }

        public event EventHandler Elapsed;

        public void Stop()
        {
            lock (this)
            {
                _cancelTimerEvent.Set();
            }
        }

        public void Start()
        {
            lock (this)
            {
                _cancelTimerEvent.Reset();
                _startTimerEvent.Set();
            }
        }

        private void Worker(object state)
        {
            var shutDownOrStart = new WaitHandle[] { _shutDownThreadEvent, _startTimerEvent };
            var shutDownOrWait = new WaitHandle[] { _shutDownThreadEvent, _cancelTimerEvent };

            while (true)
            {
                // Both are AutoResetEvents, so several Start calls made before the worker reaches
                // this wait merge into one arming.
                int signaledIndex = WaitHandle.WaitAny(shutDownOrStart);

                if (signaledIndex == 0)
                {
                    // Shut down the thread
                    break;
                }

                // else...
                // became non-idle (startTimerEvent)

                signaledIndex = WaitHandle.WaitAny(shutDownOrWait, _periodInMs);

                if (signaledIndex == 0)
                {
                    // Shut down the thread
                    break;
                }

                // A Stop set while the timer is idle is cleared when the next Start arms the
                // timer, so it does not cancel the next period.
                if (signaledIndex == 1)
                    // Timer was canceled, so start over
                    continue;

                // WaitAny returns WaitHandle.WaitTimeout for non-signaled wait events
                // signal event
                Eventer.Raise(this, Elapsed);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                _shutDownThreadEvent.Set();
                // The worker must leave its waits before the handles it waits on are disposed.
                _workerThread.Join();

                _startTimerEvent.Dispose();
                _cancelTimerEvent.Dispose();
                _shutDownThreadEvent.Dispose();
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Merges bursts of events into one combined args object. The handler is raised when the timer
    /// elapses, when InitialCount events have built up, when an args sets CombineAndCommit, or when
    /// nothing has fired for the idle period.
    /// </summary>
    public class EventThrottler<TArgs> : DisposableBase
        where TArgs : EventArgs, ICombinedEventArgs<TArgs>, new()
    {
        private bool _isRunning;
        private readonly EventThrottlerTimer _timer;
        private readonly int _periodInMs;
        private readonly int _idlePeriodInMs;

        private object _sender;
        private TArgs _combinedArgs;
        private int _initialCount;
        private bool _isImmediateCondition;

        private event EventHandler<TArgs> _handler;
        private readonly object _isRunningLock = new object();

        private DateTime _lastEventFiredTime;
        private readonly Predicate<object> _senderFilter;

        public EventThrottler(EventHandler<TArgs> handler, EventThrottlerOptions options)
        {
            EventThrottlerFlags flags = options.Flags;

            if (!flags.HasFlag(EventThrottlerFlags.ThrottlingDisabled))
            {
                Validate.AssertIsTrue<InvalidOperationException>(options.PeriodInMs > 0);
                _periodInMs = options.PeriodInMs;
            }

            if (flags.HasFlag(EventThrottlerFlags.InitialCountOverride))
            {
                Validate.AssertIsTrue<InvalidOperationException>(options.InitialCount > 0);
                _initialCount = options.InitialCount;
            }

            if (flags.HasFlag(EventThrottlerFlags.FireImmediatelyWhenIdle))
            {
                Validate.AssertIsTrue<InvalidOperationException>(options.IdlePeriodInMs > _periodInMs);
                _idlePeriodInMs = options.IdlePeriodInMs;
            }

            _handler += handler;
            _isRunning = false;
            _combinedArgs = new TArgs();
            _senderFilter = options.SenderFilter;

            // With ThrottlingDisabled, _periodInMs stays 0 and no timer thread is created. Every
            // event then goes straight to the handler.
            if (_periodInMs > 0)
            {
                _timer = new EventThrottlerTimer(_periodInMs, typeof(TArgs).ToString());
                _timer.Elapsed += OnTimeElapsed;
            }

            _lastEventFiredTime = DateTime.Now;
        }

        public void OnEventRaised(object sender, TArgs args)
        {
            if (IsDisposed)
                return;

            if (_senderFilter != null)
            {
                bool filterIsActive = _senderFilter(sender);

                // A true result from the filter means the event is dropped, not passed on.
                if (filterIsActive)
                    return;
            }

            // Zero means no throttling, just fire event right away.
            if (_periodInMs == 0)
            {
                RaiseEvent(sender, args);
                return;
            }

            lock (_isRunningLock)
            {
                // sender might be different the next call, but
                // we don't know how to combine senders, so we just
                // arbitrarily use the sender that we are given first.
                if (_sender == null)
                    _sender = sender;

                _combinedArgs.Combine(args);

                if (IsRaiseImmediatelyCondition(args))
                {
                    // InitialCount applies only to the first burst. For example, an InitialCount
                    // of 10 reached by 12 combined events drops to 0, so later bursts rely on the
                    // timer alone.
                    if (_initialCount > 0)
                        _initialCount = Math.Max(_initialCount - _combinedArgs.Count, 0);

                    // There is no need to perform timer logic any more...
                    _isImmediateCondition = true;

                    if (_isRunning)
                    {
                        _isRunning = false;
                        _timer.Stop();
                    }
                }
                else
                {
                    if (!_isRunning)
                    {
                        _isRunning = true;
                        _timer.Start();
                    }

                    return;
                }
            }

            // Called with this as the sender, so the flush happens only when _isImmediateCondition
            // was set above. A timer callback in between may already have flushed.
            OnTimeElapsed(this, EventArgs.Empty);
        }

        private bool IsRaiseImmediatelyCondition(TArgs args)
        {
            if (args.CombineAndCommit)
                return true;

            // With _initialCount at zero, the count test never forces a fire, and only the idle
            // period can trigger one.
            if (_initialCount <= 0 || _combinedArgs.Count < _initialCount)
            {
                if (_idlePeriodInMs <= 0)
                    return false;

                // if we haven't fired an event within this thread's idle timeframe, return true
                return ((DateTime.Now - _lastEventFiredTime).TotalMilliseconds > _idlePeriodInMs);
            }

            return true;
        }

        private void RaiseEvent(object sender, TArgs args)
        {
            _handler(sender, args);

            lock (_isRunningLock)
            {
                if (_idlePeriodInMs > 0)
                    _lastEventFiredTime = DateTime.Now;
            }
        }

        private void OnTimeElapsed(object sender, EventArgs args)
        {
            TArgs combinedArgs;
            object theSender;

            // the lock is just refreshing all variables, the handler is called outside of the lock, would rather not be holding locks while
            // making foreign calls...
            lock (_isRunningLock)
            {
                // if the sender is me and its NOT an immediate condition, then just return and wait for consumers to fill up...
                // otherwise, if its not me, or its an immediate condition, we want to fire the event...
                if (ReferenceEquals(sender, this) && (!_isImmediateCondition)) 
                    return;

                // get the args to raise ...
                combinedArgs = _combinedArgs;
                theSender = _sender;

                // refresh state of 'this' since now we are getting ready to raise an event ...
                _combinedArgs = new TArgs();

                _sender = null;
                _isRunning = false;
                _isImmediateCondition = false;
            }

            RaiseEvent(theSender, combinedArgs);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (_timer != null))
                _timer.Dispose();

            base.Dispose(disposing);
        }
    }
}
