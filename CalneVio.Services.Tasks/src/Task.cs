using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Timers;

using log4net;

using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Constants;
using Torrora.Common.Utilities.Events;
using CalneVio.Services.Tasks.Exceptions;
using CalneVio.Services.Tasks.Runner;
using CalneVio.Services.Tasks.States;

using Timer = System.Timers.Timer;

namespace CalneVio.Services.Tasks
{
    /// <summary>
    /// A task is a cancel token driven by a state machine of operations; Run steps it from Pending
    /// through Starting, Progressing and Finishing to Completed, or to Failed or Canceled.
    /// </summary>
    public class Task : CancelToken, IWork, IManagedTask
    {
        #region States
        public static class States
        {
            private const string PendingName = "Pending";
            /// <summary>
            /// MachineDefinition must be initialised before the State fields, because each of them
            /// looks itself up by name in it; static fields initialise in text order.
            /// </summary>
            public static readonly StateMachineDefinition MachineDefinition = DefineTaskStateMachine();
            public static readonly State Pending = MachineDefinition.StateByName(PendingName);

            private const string StartingName = "Starting";
            public static readonly State Starting = MachineDefinition.StateByName(StartingName);

            private const string ProgressingName = "Progressing";
            public static readonly State Progressing = MachineDefinition.StateByName(ProgressingName);

            private const string FinishingName = "Finishing";
            public static readonly State Finishing = MachineDefinition.StateByName(FinishingName);

            private const string CompletedName = "Completed";
            public static readonly State Completed = MachineDefinition.StateByName(CompletedName);

            private const string CanceledName = "Canceled";
            public static readonly State Canceled = MachineDefinition.StateByName(CanceledName);

            private const string FailedName = "Failed";
            public static readonly State Failed = MachineDefinition.StateByName(FailedName);

            public static StateMachineDefinition DefineTaskStateMachine()
            {
                var stateMachineBuilder = new StateMachineBuilder();
                stateMachineBuilder.AddState(PendingName);
                stateMachineBuilder.SetInitialState(PendingName);

                stateMachineBuilder.AddState(StartingName);
                stateMachineBuilder.AddTransitionFromTo(PendingName, StartingName);

                stateMachineBuilder.AddState(ProgressingName);
                stateMachineBuilder.AddTransitionFromTo(StartingName, ProgressingName);

                stateMachineBuilder.AddState(FinishingName);
                stateMachineBuilder.AddTransitionFromTo(ProgressingName, FinishingName);

                stateMachineBuilder.AddState(CompletedName);
                stateMachineBuilder.AddTransitionFromTo(FinishingName, CompletedName);

                stateMachineBuilder.AddState(FailedName);
                // Pending has no transition to Failed, so a task can only fail once it has
                // started.
                stateMachineBuilder.AddTransitionFromTo(StartingName, FailedName);
                stateMachineBuilder.AddTransitionFromTo(ProgressingName, FailedName);
                stateMachineBuilder.AddTransitionFromTo(FinishingName, FailedName);

                stateMachineBuilder.AddState(CanceledName);
                stateMachineBuilder.AddTransitionFromTo(PendingName, CanceledName);
                stateMachineBuilder.AddTransitionFromTo(StartingName, CanceledName);
                stateMachineBuilder.AddTransitionFromTo(ProgressingName, CanceledName);
                stateMachineBuilder.AddTransitionFromTo(FinishingName, CanceledName);

                return stateMachineBuilder.Construct();
            }

            /// <summary>
            ///   This determines what state to transition to next in the
            ///   task workflow.  It handles whether or not we need extra
            ///   states to be added to handle failure or cancel conditions.
            /// </summary>
            /// <param name = "current">The current state in the task workflow.</param>
            /// <param name = "isCancelRequested">Cancel status</param>
            /// <param name = "isFailed">Failed status.</param>
            /// <returns>The next state to go to.</returns>
            public static State GetNext(State current, bool isCancelRequested, bool isFailed)
            {
                // Final states have no transitions, so asking for a successor of Completed, Failed
                // or Canceled throws here.
                if (current.TransitionCount == 0)
                {
                    throw new ArgumentOutOfRangeException("current");
                }
                State nextState = null;
                foreach (State next in current.Transitions)
                {
                    if (RequiresFailureReason(next))
                    {
                        if (!isFailed)
                        {
                            // skip if failed and wasn't failed
                            continue;
                        }
                        nextState = next;
                        break;
                    }
                    if (RequiresCancel(next))
                    {
                        if (!isCancelRequested)
                        {
                            // skip if state is a cancel and not cancelled
                            continue;
                        }
                        nextState = next;
                        break;
                    }
                    // at this point we know we are in 
                    // a state that is neither cancelled 
                    // nor failed.
                    if (nextState != null)
                    {
                        // can't have more than one choice here.
                        throw new NotSupportedException();
                    }
                    nextState = next;
                }
                // Reached when the only transitions are Failed or Canceled and neither applies, as
                // from Pending with no cancel requested.
                if (nextState == null)
                {
                    // Possibly transition has not been defined.
                    throw new NotSupportedException();
                }
                return nextState;
            }

            /// <summary>
            ///   This function determines if the task workflow needs to transition to
            ///   the cancel state.
            /// </summary>
            /// <param name = "state">The state to test.</param>
            /// <returns>True if the task needs to transition to a cancel state.</returns>
            private static bool RequiresCancel(State state)
            {
                bool result = false;
                string stateName = state.Name;
                string matchedName = stateName;
                if (stateName != null && (matchedName == CanceledName))
                {
                    result = true;
                }
                return result;
            }

            /// <summary>
            ///   This function determines if the task workflow needs to transition to
            ///   the failure state.
            /// </summary>
            /// <param name = "state">The state to test.</param>
            /// <returns>True if the task needs to transition to a failure state.</returns>
            private static bool RequiresFailureReason(State state)
            {
                bool result = false;
                string stateName = state.Name;
                string matchedName = stateName;
                if (stateName != null && (matchedName == FailedName))
                {
                    result = true;
                }
                return result;
            }
        }
        #endregion

        #region Fields
        private readonly StateMachine<Operation> _machine;
        private readonly EventWaitHandle _endedWaitHandle;
        private readonly Timer _delayTimer;

        private Exception _failureReason;
        private TaskExceptionDelegate _exceptionDelegate;
        private TaskCancelDelegate _cancelDelegate;
        private object _result;
        private Action _delayRunAction;
        private bool _hasRunBeenCalled;

        private ILog _logger;

        private readonly IDictionary<Operation, bool> _operationsCompleted;
        private readonly object _operationsCompletedLocker = new object();

        private readonly string _name;
        #endregion

        #region Properties
        private ILog Logger
        {
            get { return _logger ?? LogService.Logger; }
        }
        public TaskExceptionDelegate ExceptionDelegate
        {
            set { _exceptionDelegate = value; }
        }
        public TaskCancelDelegate CancelDelegate
        {
            set { _cancelDelegate = value; }
        }

        /// <summary>
        ///   This function determines what state to transition to next in the
        ///   task workflow.  It handles whether or not we need extra
        ///   states to be added to handle failure or cancel conditions.
        /// </summary>
        /// <returns>The next state to go to.</returns>
        /// <exception cref = "InvalidOperationException">If the state machine has ended.</exception>
        /// <exception cref = "NotSupportedException">If there is not a valid transition.</exception>
        private State NextState()
        {
            if (_machine.HasEnded)
            {
                throw new InvalidOperationException();
            }
            bool isCancelRequested = IsCancelRequested;
            // Failure is judged by FailureReason being set, not by the current state, so the
            // reason must be assigned before the next transition is chosen.
            bool isFailed = FailureReason != null;
            State currentState = States.GetNext(_machine.CurrentState, isCancelRequested, isFailed);
            if (currentState == null)
            {
                throw new NotSupportedException();
            }
            return currentState;
        }

        /// <summary>
        /// A simple task description.
        /// </summary>
        public Task(string name)
            : this(name, null)
        {
        }

        /// <summary>
        /// Task ctor with logger.
        /// </summary>
        /// <param name="name">Task name.</param>
        /// <param name="logger">Logger</param>
        public Task(string name, ILog logger)
        {
            _name = name;
            // Manual reset keeps the handle signalled after the task ends, so every later wait
            // returns at once.
            _endedWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
            _machine = new StateMachine<Operation>(States.MachineDefinition, name);
            _exceptionDelegate = null;
            _delayTimer = new Timer();
            _delayTimer.Elapsed += OnDelayTimerElapsed;
            _logger = logger;
            _operationsCompleted = new Dictionary<Operation, bool>();
            IsVerboseLoggingEnabled = true;
        }

        /// <summary>
        ///   Cancel task.
        /// </summary>
        public override void Cancel()
        {
            // The check and the forced Run share the cancel lock with Run and RunOneOperation, so
            // a task that has never run is pumped to Canceled exactly once.
            lock (_cancellingLock)
            {
                if (IsCancelRequested)
                {
                    return;
                }
                base.Cancel();
                if (!_hasRunBeenCalled)
                {
                    // We need to call run to pump the task into a cancel
                    // state.
                    Logger.InfoFormat("TASK: [{0}] run (forced by a cancel)", _name);
                    // This Run executes synchronously on the cancelling thread while the lock is
                    // held, taking the task from Pending straight to Canceled, including any
                    // WhenEnded operations.
                    Run();
                }
            }
            lock (_delayTimer)
            {
                // A pending delayed start is not dropped; it is rescheduled to fire after 1 ms so
                // the delayed run happens promptly and meets the cancelled state.
                if (_delayTimer.Enabled)
                {
                    _delayTimer.Stop();
                    _delayTimer.Interval = 1;
                    _delayTimer.Start();
                }
            }
            if (_cancelDelegate != null)
            {
                _cancelDelegate.Invoke();
            }
        }

        public Exception FailureReason
        {
            get { return _failureReason; }
            set
            {
                // Null is rejected because a null reason would read as "not failed" when the next
                // state is chosen.
                Validate.ParamNotNull(value, "value");
                _failureReason = value;
            }
        }

        public bool IsFailed
        {
            get
            {
                return States.Failed == _machine.CurrentState;
            }
        }

        public bool IsSuccessful
        {
            get
            {
                return States.Completed == _machine.CurrentState;
            }
        }

        public bool IsCancelled
        {
            get
            {
                return States.Canceled == _machine.CurrentState;
            }
        }

        public bool IsEnded
        {
            get
            {
                return _machine.HasEnded;
            }
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Reading Result throws unless the task completed: TaskFailedException when it failed,
        /// TaskResultStateException when cancelled or still running.
        /// </summary>
        public object Result
        {
            get
            {
                if (IsEnded && IsSuccessful)
                {
                    return _result;
                }
                if (IsFailed)
                {
                    throw new TaskFailedException(Name, FailureReason);
                }
                throw new TaskResultStateException("Result cannot be accessed because the task has not completed successfully.");
            }
            set { _result = value; }
        }

        /// <summary>
        /// Counts only operations added with AddOperation; WhenComplete and WhenEnded operations
        /// are not tracked here. For example, 3 added and 1 run gives TaskStatus(3, 1).
        /// </summary>
        public TaskStatus TaskStatus
        {
            get
            {
                ICollection<bool> operationsCompletedStatus;
                lock (_operationsCompletedLocker)
                {
                    operationsCompletedStatus = new List<bool>(_operationsCompleted.Values);
                }
                int count = operationsCompletedStatus.Count;
                int completedCount = operationsCompletedStatus.Where(isCompleted => isCompleted).Count();
                return new TaskStatus(count, completedCount);
            }
        }
        /// <summary>
        /// Determines if the task is paused.
        /// </summary>
        public bool Paused { get; set; }

        public bool IsVerboseLoggingEnabled { get; set; }

        #endregion

        #region Utilities
        /// <summary>
        ///   Utility function to transition to a new state in response to a
        ///   task operation.
        /// </summary>
        /// <param name = "fromState">The state that the task is in.</param>
        /// <param name = "toState">The next state that the task will move to.</param>
        /// <param name="operation">The task operation that will be called.</param>
        /// <exception cref = "ArgumentNullException">If a parameter is null.</exception>
        private void WhenTransitioning(State fromState, State toState, Operation operation)
        {
            Validate.ParamNotNull(fromState, "fromState");
            Validate.ParamNotNull(toState, "toState");
            Validate.ParamNotNull(operation, "operation");
            _machine.AddTransitionItem(fromState, toState, operation);
        }
        #endregion

        #region Operation Handling

        /// <summary>
        ///   Adds an operation in response to a signal.
        /// </summary>
        /// <param name = "operation">The task operation to handle.</param>
        public void AddOperation(Operation operation)
        {
            // Every added operation runs during the Progressing to Finishing transition, in the
            // order they were added.
            WhenTransitioning(States.Progressing, States.Finishing, operation);
            lock (_operationsCompletedLocker)
            {
                // Dictionary.Add throws for a duplicate, so the same delegate instance cannot be
                // added twice.
                _operationsCompleted.Add(operation, false);
            }
        }
        #endregion

        #region Debug Utilities

        /// <summary>
        /// This is a logging utility to make the display more readable.
        /// </summary>
        /// <param name="description">The description that may need to be truncated.</param>
        /// <returns>The truncated description.</returns>
        private string TruncateDescription(string description)
        {
            // Limits only the logged method description to 50 characters; the operation itself is
            // unaffected.
            if (description.Length > 50)
            {
                return description.Substring(0, 50);
            }
            return description;
        }

        /// <summary>
        /// A utility function for writing status to the task log.
        /// </summary>
        /// <param name="operation">The current task xperation.</param>
        /// <param name="e">The current exception.</param>
        /// <param name="milliseconds">The transition time, task uptime, or task time.  -1 if no value.</param>
        private void LogCurrentStatus(Operation operation, Exception e, long milliseconds)
        {
            // Errors are logged even when verbose logging is off.
            if (IsVerboseLoggingEnabled || (e != null))
            {
                Logger.InfoFormat("TASK: [{0}], STATE: {1}, TRANSITION: {2}, OPERATION: {3}{4}{5}", 
                    _name, _machine.CurrentState.Name,
                    _machine.IsInTransition ? _machine.CurrentTransition : "none",
                    operation != null ? TruncateDescription(operation.Method.ToString()) : "none",
                    e != null ? string.Concat(", ERROR: ", e) : String.Empty,
                    milliseconds >= 0 ? string.Concat(", DURATION: ", milliseconds) : String.Empty);
            }
        }

        /// <summary>
        /// Writes a task status log message.
        /// </summary>
        /// <param name="operation">The task operation.</param>
        /// <param name="e">An exception.</param>
        private void LogCurrentStatus(Operation operation, Exception e)
        {
            LogCurrentStatus(operation, e, -1L);
        }

        /// <summary>
        /// Writes a task status message.
        /// </summary>
        /// <param name="operation">The task operation.</param>
        private void LogCurrentStatus(Operation operation)
        {
            LogCurrentStatus(operation, null, -1L);
        }

        /// <summary>
        /// Writes a task status message.
        /// </summary>
        private void LogCurrentStatus()
        {
            LogCurrentStatus(null);
        }

        /// <summary>
        /// Writes a log message that contains the transition time.
        /// </summary>
        /// <param name="milliseconds">The transition time, or -1 if no value.</param>
        private void LogDuration(long milliseconds)
        {
            LogCurrentStatus(null, null, milliseconds);
        }

        #endregion

        #region Runners

        /// <summary>
        ///   Run the task to completion on the current thread.
        /// </summary>
        public void Run()
        {
            lock (_cancellingLock)
            {
                _hasRunBeenCalled = true;
            }
            LogCurrentStatus();
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            // Each pass runs at most one operation; the loop stops once the state machine reaches
            // a final state.
            do
            {
            } while (RunOneOperation());
            stopwatch.Stop();
            LogDuration(stopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Allows processing for exactly one operation.
        /// </summary>
        public bool RunOneOperation()
        {
            lock (_cancellingLock)
            {
                _hasRunBeenCalled = true;
            }
            Operation methodOperation;
            if (Paused)
            {
                // Blocks on the calling thread, checking once a second, until unpaused or
                // cancelled.
                WaitForTaskToBeUnPaused();
            }
            if (TryGetNextOperation(out methodOperation))
            {
                try
                {
                    // An exception here records the failure, so the next chosen state is Failed.
                    methodOperation();
                }
                catch (Exception e)
                {
                    FailureReason = e;
                    // If the exception delegate returns true, the exception propagates instead;
                    // the operation is still marked completed, but the ended handle is not set on
                    // this path.
                    if ((_exceptionDelegate != null) && _exceptionDelegate(e))
                    {
                        throw;
                    }
                    // Ends the current transition as failed so that the next call moves toward the
                    // Failed state.
                    _machine.FailedTransition();
                }
                finally
                {
                    LogCurrentStatus(methodOperation, FailureReason);
                    lock (_operationsCompletedLocker)
                    {
                        // Uses the indexer, not Add, so operations queued through WhenComplete or
                        // WhenEnded are also recorded, adding to the TaskStatus total.
                        _operationsCompleted[methodOperation] = true;
                    }
                }
            }
            if (_machine.HasEnded)
            {
                // Signalled only after the final state is reached, so waiters see an ended task.
                _endedWaitHandle.Set();
            }
            return !_machine.HasEnded;
        }

        private void WaitForTaskToBeUnPaused()
        {
            while (true)
            {
                if (!Paused)
                {
                    return;
                }
                if (IsCancelRequested || IsCancelled)
                {
                    // Clearing Paused lets a cancelled task move on to its Canceled state instead
                    // of staying blocked.
                    Paused = false;
                    return;
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        ///   Run the task to completion on a thread pool thread.
        /// </summary>
        public void RunOnThreadPool()
        {
            ThreadPool.QueueUserWorkItem(delegate(object state)
                                             {
                                                Logger.InfoFormat("TASK: [{0}] running on thread pool", _name);
                                                Run();
                                             });
        }

        /// <summary>
        ///   Run the task to completion on a new thread after the given delay.
        /// </summary>
        /// <param name = "delay">The delay before completion.</param>
        /// <param name="priority">The thread priority.</param>
        /// <exception cref = "InvalidOperationException">If this is called after the task was scheduled.</exception>
        public void RunOnNewThreadAfter(TimeSpan delay, ThreadPriority priority)
        {
            // Only one delayed action is kept; a later call replaces the earlier one.
            _delayRunAction = () =>
                                  {
                                      Logger.InfoFormat("Task [{0}] running after delay on new thread ", _name);
                                      RunOnNewThread(priority);
                                  };
            RunAfter(delay);
        }

        /// <summary>
        ///   Run the task to completion on the thread pool after the given delay.
        /// </summary>
        /// <param name = "delay">Delay before completion.</param>
        /// <exception cref = "InvalidOperationException">If this is called after a task was scheduled.</exception>
        public void RunOnThreadPoolAfter(TimeSpan delay)
        {
            _delayRunAction = () => ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                Logger.InfoFormat("Task [{0}] running after delay on thread pool ", _name);
                Run();
            });
            RunAfter(delay);
        }

        /// <summary>
        /// Allows us to run something only after the delay.
        /// </summary>
        /// <param name="delay">The wait time before run occurs.</param>
        private void RunAfter(TimeSpan delay)
        {
            // A delayed run may only be scheduled while the task is still Pending, otherwise
            // InvalidOperationException is thrown.
            Validate.AssertIsTrue<InvalidOperationException>(_machine.CurrentState == States.Pending);
            Logger.InfoFormat("Task [{0}] will run on thread pool after {1} ms", _name, delay.TotalMilliseconds);
            // The delay is raised to a configured minimum, so a zero or negative delay still waits
            // that minimum.
            _delayTimer.Interval = Math.Max(Constants.TaskDelayMinimumMillis, delay.TotalMilliseconds);
            // AutoReset stays on, but CleanupDelayTimer disposes the timer on the first tick, so
            // the action runs only once.
            _delayTimer.AutoReset = true;
            _delayTimer.Start();
        }

        private void OnDelayTimerElapsed(object sender, ElapsedEventArgs e)
        {
            CleanupDelayTimer();
        }

        private void CleanupDelayTimer()
        {
            lock (_delayTimer)
            {
                // The Enabled check under the lock keeps a late or concurrent tick from running
                // the action again after the timer was stopped.
                if (_delayTimer.Enabled)
                {
                    if (_delayRunAction != null)
                    {
                        _delayRunAction();
                    }
                    _delayTimer.Elapsed -= OnDelayTimerElapsed;
                    _delayTimer.Stop();
                    _delayTimer.Close();
                    _delayTimer.Dispose();
                }
            }
        }

        /// <summary>
        /// This utility function allows us to push the event handler invocation
        /// into a thread.
        /// </summary>
        /// <typeparam name="THandlerArgs">The type of the handler arguments.</typeparam>
        /// <typeparam name="TEventArgs">The type of the event args, which default to the 
        /// the handler argument type.</typeparam>
        /// <param name="sender">The sender. (event producer).</param>
        /// <param name="handler">The handler.  (event consumer).</param>
        /// <param name="args">The event args.</param>
        public static void RaiseOnNewThread<THandlerArgs, TEventArgs>(object sender, EventHandler<THandlerArgs> handler, TEventArgs args)
            where THandlerArgs : EventArgs
            where TEventArgs : THandlerArgs
        {
            // A fresh task is made per call, so each raise runs on its own new thread.
            var commitTask = new Task("EventRaiser");
            commitTask.AddOperation(() => Eventer.Raise(sender, handler, args));
            commitTask.RunOnNewThread();
        }

        /// <summary>
        /// This utility function allows us to push the event handler invocation
        /// into a thread.
        /// </summary>
        /// <param name="sender">The sender - the event producer.</param>
        /// <param name="handler">The handler - The event consumer.</param>
        public static void RaiseOnNewThread(object sender, EventHandler handler)
        {
            var commitTask = new Task("EventRaiser");
            commitTask.AddOperation(() => Eventer.Raise(sender, handler));
            commitTask.RunOnNewThread();
        }

        /// <summary>
        /// Utility function pushes event handler invocation into a
        /// thread on the thread pool.
        /// </summary>
        /// <typeparam name="THandlerArgs">The type of the event args for wrapping.</typeparam>
        /// <param name="handler">The handler being wrapped.</param>
        /// <returns>A wrapped event handler.</returns>
        public static EventHandler<THandlerArgs> HandleOnThreadPool<THandlerArgs>(EventHandler<THandlerArgs> handler) where THandlerArgs : EventArgs
        {
            // Each call of the returned handler builds a fresh task, so a later or overlapping call
            // never adds to a task that has ended or is still running.
            return ((sender, args) =>
                        {
                            var handlerTask = new Task("EventHandler");
                            handlerTask.AddOperation(() => handler(sender, args));
                            // Execute the task on the thread pool
                            handlerTask.RunOnThreadPool();
                        });
        }

        /// <summary>
        /// Pushes an async callback into a thread so that 
        /// the async call back doesn't get on the call stack
        /// and cannot block the callback that started it.
        /// </summary>
        /// <param name="callback">Async call back.</param>
        /// <returns>Async call back handled in another thread.</returns>
        public static AsyncCallback HandleOnThreadPool(AsyncCallback callback)
        {
            return result =>
                       {
                           var callbackTask = new Task("EventHandler");
                           callbackTask.AddOperation(() => callback(result));
                           // Execute the task on the thread pool
                           callbackTask.RunOnThreadPool();
                       };
        }

        /// <summary>
        /// Handles an operation on a thread from the thread pool.
        /// </summary>
        /// <param name="handler">The operation to handle.</param>
        /// <returns>The encapsulated operation handled on a thread.</returns>
        public static Operation HandleOnThreadPool(Operation handler)
        {
            return delegate
                       {
                           var handlerTask = new Task("EventHandler");
                           handlerTask.AddOperation(handler);
                           // Execute the task on the thread pool
                           handlerTask.RunOnThreadPool();
                       };
        }

        /// <summary>
        /// Generic encapsulator for pushing a delegate onto another
        /// thread pool thread.  This isolates the caller from handled
        /// the handler on its own thread stack.
        /// </summary>
        /// <typeparam name="TParam">The parameter type.</typeparam>
        /// <param name="handler">The handler.</param>
        /// <returns>An encapsulated, task wrapped operation.</returns>
        public static Operation<TParam> HandleOnThreadPool<TParam>(Operation<TParam> handler)
        {
            return delegate(TParam param)
                       {
                           var handlerTask = new Task("EventHandler");
                           handlerTask.AddOperation(() => handler(param));
                           // Execute the task on the thread pool
                           handlerTask.RunOnThreadPool();
                       };
        }

        /// <summary>
        /// Generic encapsulator for pushing a two parameter delegate onto 
        /// another thread pool thread.  This isolates the caller from 
        /// handled the handler on its own thread stack.
        /// </summary>
        /// <typeparam name="TParam1">The type for the first param.</typeparam>
        /// <typeparam name="TParam2">The type for the second param.</typeparam>
        /// <param name="handler">The delegate being handled.</param>
        /// <returns>An encapsulated, task wrapped operation.</returns>
        public static Operation<TParam1, TParam2> HandleOnThreadPool<TParam1, TParam2>(Operation<TParam1, TParam2> handler)
        {
            return delegate(TParam1 param1, TParam2 param2)
                       {
                           var handlerTask = new Task("EventHandler");
                           handlerTask.AddOperation(() => handler(param1, param2));
// Execute the task on the thread pool
                           handlerTask.RunOnThreadPool();
                       };
        }

        /// <summary>
        ///   Run the task to competion on a new thread.
        /// </summary>
        public void RunOnNewThread()
        {
            RunOnNewThread(ApartmentState.MTA, ThreadPriority.Normal);
        }

        /// <summary>
        ///   Runs the task on a new thread.
        /// </summary>
        /// <param name="priority">The task thread priority.</param>
        public void RunOnNewThread(ThreadPriority priority)
        {
            RunOnNewThread(ApartmentState.MTA, priority);
        }

        /// <summary>
        ///   Runs the task on a new thread with the given apartment state.
        /// </summary>
        /// <param name = "state">The apartment state for the thread.</param>
        public void RunOnNewThread(ApartmentState state)
        {
            RunOnNewThread(state, ThreadPriority.Normal);
        }

        /// <summary>
        /// Runs the task on a new thread.
        /// </summary>
        /// <param name="state">The apartment state.</param>
        /// <param name="priority">The task thread priority.</param>
        public void RunOnNewThread(ApartmentState state, ThreadPriority priority)
        {
            Logger.InfoFormat("Task [{0}] run on new thread {1}", _name, state);
            // A new foreground thread by default, so it can keep the process alive until Run
            // returns.
            var thread = new Thread(Run);
            thread.SetApartmentState(state);
            thread.Priority = priority;
            thread.Start();
        }

        #endregion

        #region Tasks
        /// <summary>
        ///   Pulls the next operation from the state machine and looks for 
        ///   state transitions.  This internal private function runs operations
        ///   inside the state machine until hitting a state that contains a
        ///   task operation.
        /// </summary>
        /// <param name = "operation">The generated operation.</param>
        /// <returns>True if we got an operation.</returns>
        private bool TryGetNextOperation(out Operation operation)
        {
            operation = null;
            State state;
            // Steps through transitions with no operations until one yields an operation or the
            // machine ends; an empty transition is finished and the next state chosen.
            while (!_machine.HasEnded && (operation == null))
            {
                // A new state is only chosen between transitions, so a cancel or failure recorded
                // mid-transition takes effect after the current transition's remaining operations.
                if (!_machine.IsInTransition)
                {
                    state = NextState();
                    _machine.StartTransitionTo(state);
                }
                if (!_machine.TryGetNextOperation(out operation))
                {
                    _machine.DoneTransition();
                }
            }
            return (operation != null);
        }

        /// <summary>
        ///   Add an operation to be performed when the task is finished processing.
        ///   Previous call operation chains must be completed normally before this
        ///   one is executed.
        /// </summary>
        /// <param name = "operation">The task operation to perform.</param>
        public void WhenComplete(Operation operation)
        {
            WhenTransitioning(States.Finishing, States.Completed, operation);
        }

        /// <summary>
        ///   Add an operation to be performed when the task has completed, failed,
        ///   or has been cancelled.
        /// </summary>
        /// <param name = "operation">The task operation to perform.</param>
        public void WhenEnded(Operation operation)
        {
            // Registers the same operation on every path into a final state, so it runs once
            // whichever way the task ends.
            WhenTransitioning(States.Finishing, States.Completed, operation);
            WhenTransitioning(States.Starting, States.Failed, operation);
            WhenTransitioning(States.Progressing, States.Failed, operation);
            WhenTransitioning(States.Finishing, States.Failed, operation);
            WhenTransitioning(States.Pending, States.Canceled, operation);
            WhenTransitioning(States.Starting, States.Canceled, operation);
            WhenTransitioning(States.Progressing, States.Canceled, operation);
            WhenTransitioning(States.Finishing, States.Canceled, operation);
        }
        #endregion

        #region TaskWait

        /// <summary>
        /// This function blocks until the task has run to completion.
        /// </summary>
        public void IsEndedWait()
        {
            // Waits with no timeout; this blocks for ever if the task never runs or an exception
            // escapes through the exception delegate.
            _endedWaitHandle.WaitOne();
        }

        /// <summary>
        /// This function will wait until the task finishes with
        ///     a timeout.
        /// </summary>
        /// <param name="timeoutInMilliseconds">Wait timeout.</param>
        /// <returns>True if the task has ended.</returns>
        public bool IsEndedWait(int timeoutInMilliseconds)
        {
            return _endedWaitHandle.WaitOne(timeoutInMilliseconds);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Cancel the task and ensure that it is finished.
        /// </summary>
        /// <param name="task">A task.</param>
        public static void Stop(Task task)
        {
            if (task != null)
            {
                task.Logger.InfoFormat("Task [{0}] stopping", task._name);
                // Cancel forces a run of a task that was never started, so the wait that follows
                // can return.
                task.Cancel();
                task.IsEndedWait();
            }
        }

        /// <summary>
        /// This function will wait until a task has completed.
        /// </summary>
        /// <param name="task">A task.</param>
        public static void WaitForFinish(Task task)
        {
            if (task != null)
            {
                task.IsEndedWait();
            }
        }
        #endregion
    }
}
