using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using CalneVio.Services.Tasks.Runner;
using CalneVio.Services.Tasks.States;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Constants;
using Torrora.Common.Utilities.Events;
using CalneVio.Services.Tasks.Exceptions;
using log4net;
using Timer = System.Timers.Timer;
using CalneVio.Services.Logging;

//
// Many of these ideas are inspired by the Unified Task Framework in .NET,
// commonly called the Task Parallel Library (TPL). I suggest this MSDN article:
// http://msdn.microsoft.com/en-us/library/dd460717.aspx
//

namespace CalneVio.Services.Tasks
{
	public class TaskDeprecated : CancelToken, IWork, IManagedTask
	{
		public static class States
		{
			#region Private Constants

			private const string PendingName = "Pending";
			private const string StartingName = "Starting";
			private const string ProgressingName = "Progressing";
			private const string FinishingName = "Finishing";
			private const string CompletedName = "Completed";
			private const string CanceledName = "Canceled";
			private const string FailedName = "Failed";

			#endregion

			#region Public Static Constants

			public static readonly StateMachineDefinition MachineDefinition = DefineTaskStateMachine();

			public static readonly State Pending = MachineDefinition.StateByName(PendingName);
			public static readonly State Starting = MachineDefinition.StateByName(StartingName);
			public static readonly State Progressing = MachineDefinition.StateByName(ProgressingName);
			public static readonly State Finishing = MachineDefinition.StateByName(FinishingName);
			public static readonly State Completed = MachineDefinition.StateByName(CompletedName);
			public static readonly State Canceled = MachineDefinition.StateByName(CanceledName);
			public static readonly State Failed = MachineDefinition.StateByName(FailedName);

			#endregion

			#region Static Methods

			public static StateMachineDefinition DefineTaskStateMachine()
			{
				// The following is the state machine definition for a typical task.
				//
				//                Pending ---------------------> Starting
				//                   |                 |           |
				//                   |                 |           v
				//                   |                 |        Progressing
				//                   |                 |           |
				//                   |                 |           v
				//                   |                 |---- Finishing
				//                   |                 |           |
				//                   v                 |           |
				//   Canceled <-------------------------------------|--------> Completed
				//                                                  |
				//                                                  |
				//   Failed <---------------------------------------

				// Create the state machine
				var stateMachineBuilder = new StateMachineBuilder();

				// Pending state (going to Starting, Canceled)
				stateMachineBuilder.AddState(PendingName);
				// Pending must be the initial state, because RunAfter checks for it and Pending
				// has no route to Failed.
				stateMachineBuilder.SetInitialState(PendingName);

				// Starting state (going to Progressing, Failed, Canceled)
				stateMachineBuilder.AddState(StartingName);
				stateMachineBuilder.AddTransitionFromTo(PendingName, StartingName);

				// Progressing state (going to Finishing, Failed, Canceled)
				stateMachineBuilder.AddState(ProgressingName);
				stateMachineBuilder.AddTransitionFromTo(StartingName, ProgressingName);

				// Finishing state (going to Completed, Failed, Canceled)
				stateMachineBuilder.AddState(FinishingName);
				stateMachineBuilder.AddTransitionFromTo(ProgressingName, FinishingName);

				// Completed state (terminal state)
				stateMachineBuilder.AddState(CompletedName);
				stateMachineBuilder.AddTransitionFromTo(FinishingName, CompletedName);

				// Failed state (terminal state)
				stateMachineBuilder.AddState(FailedName);
				stateMachineBuilder.AddTransitionFromTo(StartingName, FailedName);
				stateMachineBuilder.AddTransitionFromTo(ProgressingName, FailedName);
				stateMachineBuilder.AddTransitionFromTo(FinishingName, FailedName);

				// Canceled state (terminal state)
				stateMachineBuilder.AddState(CanceledName);
				// Pending can only go to Starting or Canceled, so a task cancelled before it runs
				// ends Canceled without any operation added for Progressing.
				stateMachineBuilder.AddTransitionFromTo(PendingName, CanceledName);
				stateMachineBuilder.AddTransitionFromTo(StartingName, CanceledName);
				stateMachineBuilder.AddTransitionFromTo(ProgressingName, CanceledName);
				stateMachineBuilder.AddTransitionFromTo(FinishingName, CanceledName);

				// Return the state machine
				return stateMachineBuilder.Construct();
			}

			/// <summary>
			/// Gets the next state based on a number of parameters.
			/// </summary>
			/// <param name="current">The current state.</param>
			/// <param name="isCancelRequested">true if a cancel has been requested, otherwise false.</param>
			/// <param name="isFailed">true if a failure has been declared, otherwise false.</param>
			/// <returns>The next appropriate state</returns>
			/// <exception cref="System.ArgumentOutOfRangeException">Raised if the current state has no possible transitions.</exception>
			/// <exception cref="System.NotSupportedException">Raised if the next state cannot be determined.</exception>
			public static State GetNext(State current, bool isCancelRequested, bool isFailed)
			{
				// Check the number of transitions
				if (current.TransitionCount == 0)
					throw new ArgumentOutOfRangeException("current");

				// Determine the next state
				State next = null;
				// Walks every transition of the current state, so a state may have at most one
				// plain (non-fail, non-cancel) transition; a second one throws
				// NotSupportedException.
				foreach (State transition in current.Transitions)
				{
					// Failed and Canceled are taken only when their flag is set, and the first
					// matching one ends the search, so a failure or cancel wins over the plain
					// transition whatever the order.
					if (RequiresFailureReason(transition))
					{
						if (!isFailed)
							continue;
						next = transition;
						break;
					}
					if (RequiresCancel(transition))
					{
						if (!isCancelRequested)
							continue;
						next = transition;
						break;
					}
					// Reached only for a plain transition; finding two of them means the next
					// state is ambiguous.
					if (next != null)
						throw new NotSupportedException();
					next = transition;
				}

				// Check the next state
				if (next == null)
					throw new NotSupportedException();

				// Supply the next state
				return next;
			}

			#endregion

			#region Private Static Methods

			private static bool RequiresCancel(State state)
			{
				bool isRequired = false;
				// Compared by name, so a state named Canceled in any definition counts as a cancel
				// target.
				switch (state.Name)
				{
					case CanceledName:
						isRequired = true;
						break;
				}
				return isRequired;
			}

			private static bool RequiresFailureReason(State state)
			{
				bool isRequired = false;
				switch (state.Name)
				{
					case FailedName:
						isRequired = true;
						break;
				}
				return isRequired;
			}

			#endregion
		}

		#region Private Member Variables

		private readonly StateMachine<Operation> _machine;
		private readonly EventWaitHandle _endedWaitHandle;		// A handle that can be used to determine when the Task has ended
		private readonly Timer _delayTimer;						// Used only when a delayed run is needed
		private Exception _failureReason;						// Failure reason, if BeginFail() used
		private TaskExceptionDelegate _exceptionDelegate;		// Called when an exception was raised (may be null)
		private TaskCancelDelegate _cancelDelegate;				// Called when a cancel has been requested
		private Action _delayRunAction;							// Action to perform when a delayed run timer has elapsed
		private bool _hasRunBeenCalled;							// Determines if the Run() method has been called
		private ILog _logger;									// Task Logger
		private readonly object _operationsCompletedLocker = new object();
		private IDictionary<Operation, bool> _operationsCompleted; // Keeps track of the number of operations completed
		private readonly string _name;
		private object _result;

		#endregion

		#region Properties

		private ILog Logger
		{
			get { return _logger ?? LogService.Logger; }
		}

		public TaskExceptionDelegate ExceptionDelegate
		{
			set
			{
				_exceptionDelegate = value;
			}
		}

		public TaskCancelDelegate CancelDelegate
		{
			set
			{
				_cancelDelegate = value;
			}
		}

		#endregion

		#region Private Methods

		private State NextState()
		{
			if (_machine.HasEnded)
				throw new InvalidOperationException();

			// Get the next appropriate state
			bool isCancelRequested = IsCancelRequested;
			// Failure is judged by FailureReason being set, not by the machine state, so once a
			// reason is set the next step from any non-terminal state with a Failed transition
			// goes to Failed.
			bool isFailed = FailureReason != null;
			State next = TaskDeprecated.States.GetNext(_machine.CurrentState, isCancelRequested, isFailed);
			if (next == null)
				throw new NotSupportedException();

			// Supply the next state
			return next;
		}

		#endregion

		#region Static Methods

		public static void RaiseOnNewThread<THandlerArgs, TEventArgs>(object sender, EventHandler<THandlerArgs> handler, TEventArgs args)
			where THandlerArgs : EventArgs
			where TEventArgs : THandlerArgs
		{
			// Each call builds a fresh task, so several raises never share operations.
			var raiseTask = new TaskDeprecated("EventRaiser");
			raiseTask.AddOperation(() => Eventer.Raise(sender, handler, args));
			raiseTask.RunOnNewThread();
		}

		public static void RaiseOnNewThread(object sender, EventHandler handler)
		{
			var raiseTask = new TaskDeprecated("EventRaiser");
			raiseTask.AddOperation(() => Eventer.Raise(sender, handler));
			raiseTask.RunOnNewThread();
		}

		public static EventHandler<THandlerArgs> HandleOnThreadPool<THandlerArgs>(EventHandler<THandlerArgs> handler)
			where THandlerArgs : EventArgs
		{
			// Each call of the wrapped handler builds a fresh task, so a later or overlapping call
			// never adds to a task that has ended or is still running.
			return (sender, args) =>
			{
				var handlerTask = new TaskDeprecated("EventHandler");
				handlerTask.AddOperation(() => handler(sender, args));
				handlerTask.RunOnThreadPool();
			};
		}

		public static AsyncCallback HandleOnThreadPool(AsyncCallback callback)
		{
			return result =>
			{
				var callbackTask = new TaskDeprecated("EventHandler");
				callbackTask.AddOperation(() => callback(result));
				callbackTask.RunOnThreadPool();
			};
		}

		public static Operation HandleOnThreadPool(Operation handler)
		{
			return () =>
			{
				var handlerTask = new TaskDeprecated("EventHandler");
				handlerTask.AddOperation(handler);
				handlerTask.RunOnThreadPool();
			};
		}

		public static Operation<TParam> HandleOnThreadPool<TParam>(Operation<TParam> handler)
		{
			return param =>
			{
				var handlerTask = new TaskDeprecated("EventHandler");
				handlerTask.AddOperation(() => handler(param));
				handlerTask.RunOnThreadPool();
			};
		}

		public static Operation<TParam1, TParam2> HandleOnThreadPool<TParam1, TParam2>(
			Operation<TParam1, TParam2> handler)
		{
			return (param1, param2) =>
			{
				var handlerTask = new TaskDeprecated("EventHandler");
				handlerTask.AddOperation(() => handler(param1, param2));
				handlerTask.RunOnThreadPool();
			};
		}

		#endregion

		#region Public Methods

		public TaskDeprecated(string name)
			: this(name, (ILog)null)
		{
		}

		public TaskDeprecated(string name, ILog logger)
		{
			_name = name;
			_endedWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
			_machine = new StateMachine<Operation>(States.MachineDefinition, name);
			_exceptionDelegate = null;
			_delayTimer = new Timer();
			_delayTimer.Elapsed += OnDelayTimerElapsed;
			_logger = logger;
			_operationsCompleted = new Dictionary<Operation, bool>();
			IsVerboseLoggingEnabled = true; // By default, this is true;
		}

		/// <summary>
		/// Cancel the task by requesting that it not continue.
		/// </summary>
		/// <remarks>
		/// It is likely that cancellation is occurring from a thread other than
		/// the one from which Run()/RunOneOperation() is running. It is the responsibility of
		/// subclasses, after having made calls to base Begin methods, to check the
		/// IsCancelRequested after those critical calls have completed and transition to
		/// the IsCancelled state appropriately -- this transition is NOT taken care of
		/// in base Begin methods, it must be done in the subclass. This permits
		/// subclasses to cannot abort in the middle of some critical operation. In
		/// other words, after calls to methods such as BeginLoad(), it is the responsibility
		/// of the subclass to make sure to check for the cancel request to determine if the
		/// next state should be IsLoaded or IsCancelled.
		/// </remarks>
		public override void Cancel()
		{
			// Cancel and Run share this lock so _hasRunBeenCalled and the cancel request are read
			// and set together.
			lock (_cancellingLock)
			{
				if (IsCancelRequested)
					return; // Ignore: Cancel already requested
				base.Cancel();

				// If the task has not been run, run it
				if (!_hasRunBeenCalled)
				{
					Logger.InfoFormat("TASK: [{0}] run (forced by a cancel)", _name);
					// A task never run must still reach an end so IsEndedWait returns; this runs
					// it synchronously on the cancelling thread, going from Pending straight to
					// Canceled.
					Run();
				}
			}

			// If the delay timer is in use, reset it so the Task ends very shortly
			lock (_delayTimer)
			{
				// Restarting with a 1 ms interval makes the delayed run fire almost at once, so
				// the task starts, sees the cancel and ends instead of waiting the full delay.
				if (_delayTimer.Enabled)
				{
					_delayTimer.Stop();
					_delayTimer.Interval = 1;
					_delayTimer.Start();
				}
			}

			// Delegate -- if set...
			if (_cancelDelegate != null)
				_cancelDelegate();
		}

		public Exception FailureReason
		{
			get { return _failureReason; }
			set
			{
				// Null is rejected, so once a failure reason is set it cannot be cleared.
				Validate.ParamNotNull(value, "value");
				_failureReason = value;
			}
		}

		public bool IsFailed
		{
			get { return TaskDeprecated.States.Failed == _machine.CurrentState; }
		}

		public bool IsSuccessful
		{
			get { return TaskDeprecated.States.Completed == _machine.CurrentState; }
		}

		public bool IsCancelled
		{
			get { return TaskDeprecated.States.Canceled == _machine.CurrentState; }
		}

		public bool IsEnded
		{
			get { return _machine.HasEnded; }
		}

		public string Name
		{
			get { return _name; }
		}

		public object Result
		{
			get
			{
				// The result is handed out only after a successful end; a failed task throws with
				// its reason, and any other state throws a state exception.
				if (IsEnded && IsSuccessful)
					return _result;
				if (IsFailed)
					throw new TaskFailedException(Name, FailureReason);
				throw new TaskResultStateException(
					"Result cannot be accessed because the task has not completed successfully.");
			}
			set { _result = value; }
		}

		public TaskStatus TaskStatus
		{
			get
			{
				ICollection<bool> operationsCompletedValues;
				// Values are copied under the lock so counting runs on a snapshot while operations
				// may still be marked done.
				lock (_operationsCompletedLocker)
					operationsCompletedValues = new List<bool>(_operationsCompleted.Values);

				return new TaskStatus(operationsCompletedValues.Count,
									  operationsCompletedValues.Where(isCompleted => isCompleted).Count());
			}
		}

		/// <summary>
		/// By default, the task will stopped on this machine's performance. If a task needs to be paused, (i.e. when CopyWizard is pausing its progress)
		/// this property must be set to true.
		/// </summary>
		public bool Paused { get; set; }

		/// <summary>
		/// Determines if this logger should output all available information or if it should be more discreet about its
		/// logging. Defaults to true.
		/// </summary>
		public bool IsVerboseLoggingEnabled { get; set; }

		private void WhenTransitioning(State fromState, State toState, Operation operation)
		{
			Validate.ParamNotNull(fromState, "fromState");
			Validate.ParamNotNull(toState, "toState");
			Validate.ParamNotNull(operation, "operation");

			// Create a transition
			_machine.AddTransitionItem(fromState, toState, operation);
		}

		/// <summary>
		/// Operations run during the Progressing to Finishing transition. The operation delegate is
		/// also the dictionary key, so adding the same delegate instance twice throws.
		/// </summary>
		public void AddOperation(Operation operation)
		{
			// Progressing transition -> Finishing transition
			WhenTransitioning(TaskDeprecated.States.Progressing, TaskDeprecated.States.Finishing, operation);
			// Add the operation
			lock(_operationsCompletedLocker)
				_operationsCompleted.Add(operation, false);
		}

		#endregion

		#region IWork Members

		private void LogCurrentStatus(Operation operation, Exception e, long milliseconds)
		{
			// Errors are always logged; plain status lines only when verbose logging is on.
			if (!IsVerboseLoggingEnabled && e == null)
				return; // Ignore -- not verbose

			Logger.InfoFormat("TASK: [{0}], STATE: {1}, TRANSITION: {2}, OPERATION: {3}{4}{5}", 
				_name, 
				_machine.CurrentState.Name,
				_machine.IsInTransition ? _machine.CurrentTransition : "none", 
				operation != null ? TruncateDescription(operation.Method.ToString()) : "none", 
				e != null ? ", ERROR: " + e : "", 
				milliseconds >= 0 ? ", DURATION: " + milliseconds : "");
		}

		private string TruncateDescription(string description)
		{
			// Method signatures longer than 50 characters are cut to their first 50 to keep log
			// lines short.
			return description.Length > 50 ? description.Substring(0, 50) : description;
		}

		private void LogCurrentStatus(Operation operation, Exception e)
		{
			LogCurrentStatus(operation, e, -1);
		}

		private void LogCurrentStatus(Operation operation)
		{
			LogCurrentStatus(operation, null, -1);
		}

		private void LogCurrentStatus()
		{
			LogCurrentStatus((Operation)null);
		}

		private void LogDuration(long milliseconds)
		{
			LogCurrentStatus(null, null, milliseconds);
		}

		public void Run()
		{
			// Called when Task.Run() should run in the context of the calling thread
			lock (_cancellingLock)
			{
				// Mark that the Run() method has been called
				_hasRunBeenCalled = true;
			}

			LogCurrentStatus();
			var stopwatch = new System.Diagnostics.Stopwatch();
			stopwatch.Start();

			// Each call runs at most one operation; the loop stops once the machine reaches a
			// terminal state.
			while (RunOneOperation())
				;

			stopwatch.Stop();
			LogDuration(stopwatch.ElapsedMilliseconds);
		}

		public bool RunOneOperation()
		{
			// Mark that the Run() method has been called
			lock (_cancellingLock)
				_hasRunBeenCalled = true;

			// Supplies an operation that should be invoked
			Operation operation;

			//Need to make sure the current status is enabled before invoking the next operation
			if (Paused)
				WaitForTaskToBeUnPaused();

			// Try to get the next operation
			if (TryGetNextOperation(out operation))
			{
				try
				{
					try
					{
						// Invoke the operation in the current calling thread context
						operation();
					}
					catch (Exception e)
					{
						// Setting the reason first makes NextState choose Failed on the next step.
						FailureReason = e;

						// Allow delegate to forward exception
						if (_exceptionDelegate != null && _exceptionDelegate(e))
							throw;

						_machine.FailedTransition();
					}
				}
				finally
				{
					// Runs even when the exception is rethrown, so the operation is always logged
					// and counted as completed.
					LogCurrentStatus(operation, FailureReason);
					// Mark that the operation has been completed
					lock(_operationsCompletedLocker)
						_operationsCompleted[operation] = true;
				}
			}

			// If the state machine has ended...
			if (_machine.HasEnded)
			{
				// Set the event -- so that any clients blocked on the IsEndedWait()
				// method will resume execution
				_endedWaitHandle.Set();
			}

			// Do we need to run another operation?
			// We need to run another operation so long as we haven't and reached an ending state...
			return !_machine.HasEnded;
		}

		private void WaitForTaskToBeUnPaused()
		{
			while (true)
			{
				if (!Paused)
					return; // Task is not paused

				// A cancel releases a pause so the task can move on to Canceled instead of
				// sleeping forever.
				if (IsCancelRequested || IsCancelled)
				{
					// Cancel called before this task was paused, so send it along its merry way
					Paused = false;
					return;
				}

				// Wait for whatever to happen with this task
				Thread.Sleep(1000);
			}
		}

		public void RunOnThreadPool()
		{
			// Called when Task.Run() should run on a new thread
			// Starts a new task on a new thread that will be pulled from the dispatcher thread pool
			ThreadPool.QueueUserWorkItem(task =>
			{
				Logger.InfoFormat("TASK: [{0}] running on thread pool", _name);
				Run();
			});
		}

		public void RunOnNewThreadAfter(TimeSpan delay, ThreadPriority priority)
		{
			_delayRunAction = () =>
			{
				Logger.InfoFormat("Task [{0}] running after delay on new thread ", this._name);
				RunOnNewThread(priority);
			};

			RunAfter(delay);
		}

		public void RunOnThreadPoolAfter(TimeSpan delay)
		{
			_delayRunAction = () =>
			{
				ThreadPool.QueueUserWorkItem(task =>
				{
					Logger.InfoFormat("Task [{0}] running after delay on thread pool ", this._name);
					Run();
				});
			};

			RunAfter(delay);
		}

		private void RunAfter(TimeSpan delay)
		{
			// A delayed run may only be scheduled before the task leaves Pending.
			Validate.AssertIsTrue<InvalidOperationException>(_machine.CurrentState == TaskDeprecated.States.Pending);

			Logger.InfoFormat("Task [{0}] will run on thread pool after {1} ms", this._name, delay.TotalMilliseconds);

			// Delays below the minimum are raised to it; for example a 500 ms request with a 2000
			// ms minimum waits 2000 ms.
			_delayTimer.Interval = Math.Max(Constants.TaskDelayMinimumMillis, delay.TotalMilliseconds);
			// AutoReset only keeps Enabled true inside the handler, which CleanupDelayTimer
			// checks; the timer is disposed after the first run.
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
				// Checked under the lock so the delayed action runs only once, even if Elapsed
				// fires twice or Cancel restarts the timer.
				if (_delayTimer.Enabled)
				{
					// Invoke the action assigned to be performed when the delay has elapsed
					if (_delayRunAction != null)
						_delayRunAction();
					// Cleanup the timer
					_delayTimer.Elapsed -= OnDelayTimerElapsed;
					_delayTimer.Stop();
					_delayTimer.Close();
					_delayTimer.Dispose();
				}
			}
		}

		// RunOnNewThread original raiser version
		public void RunOnNewThread()
		{
			RunOnNewThread(ApartmentState.MTA, ThreadPriority.Normal);
		}

		public void RunOnNewThread(ThreadPriority priority)
		{
			RunOnNewThread(ApartmentState.MTA, priority);
		}

		public void RunOnNewThread(ApartmentState state)
		{
			RunOnNewThread(state, ThreadPriority.Normal);
		}

		public void RunOnNewThread(ApartmentState state, ThreadPriority priority)
		{
			// Called when Task.Run() should run on a new thread
			// Starts a new task on a new thread
			Logger.InfoFormat("Task [{0}] run on new thread {1}", this._name, state);
			// The thread runs the whole task; Run blocks until a terminal state.
			var thread = new Thread(Run);
			thread.SetApartmentState(state);
			thread.Priority = priority;
			thread.Name = _name;
			thread.Start();
		}

		private bool TryGetNextOperation(out Operation operation)
		{
			operation = null;

			// Determine the operation to be performed
			while (!_machine.HasEnded && (operation == null))
			{
				// A new transition starts only once the previous one has no operations left.
				if (!_machine.IsInTransition)
				{
					State nextState = NextState();
					_machine.StartTransitionTo(nextState);
				}

				// Get the next operation -- ignoring the current transition status says that we wish to service another transition
				if (!_machine.TryGetNextOperation(out operation))
					// Make the transition complete -- stops the transition timer, etc.
					_machine.DoneTransition();
			}

			return operation != null;
		}

		#endregion

		#region Define the exit points -- used directly be client

		public void WhenComplete(Operation operation)
		{
			WhenTransitioning(TaskDeprecated.States.Finishing, TaskDeprecated.States.Completed, operation);
		}

		/// <summary>
		/// One operation is registered on every route into a terminal state, so it runs whichever
		/// way the task ends.
		/// </summary>
		public void WhenEnded(Operation operation)
		{
			// Any central state can end up in the three following cases...
			WhenTransitioning(TaskDeprecated.States.Finishing, TaskDeprecated.States.Completed, operation); // Normal successful termination
			WhenTransitioning(TaskDeprecated.States.Starting, TaskDeprecated.States.Failed, operation); // Because of a failure
			WhenTransitioning(TaskDeprecated.States.Progressing, TaskDeprecated.States.Failed, operation); // Because of a failure
			WhenTransitioning(TaskDeprecated.States.Finishing, TaskDeprecated.States.Failed, operation); // Because of a failure
			WhenTransitioning(TaskDeprecated.States.Pending, TaskDeprecated.States.Canceled, operation); // Because of a cancel
			WhenTransitioning(TaskDeprecated.States.Starting, TaskDeprecated.States.Canceled, operation); // Because of a cancel
			WhenTransitioning(TaskDeprecated.States.Progressing, TaskDeprecated.States.Canceled, operation); // Because of a cancel
			WhenTransitioning(TaskDeprecated.States.Finishing, TaskDeprecated.States.Canceled, operation); // Because of a cancel
		}

		#endregion

		#region Task-oriented synchronous methods

		// This is used by clients to simply block on a Task...
		public void IsEndedWait()
		{
			_endedWaitHandle.WaitOne();
		}

		public bool IsEndedWait(int timeoutInMilliseconds)
		{
			return _endedWaitHandle.WaitOne(timeoutInMilliseconds);
		}

		#endregion

		#region Helpful Static Methods

		public static void Stop(TaskDeprecated task)
		{
			if (task != null)
			{
				task.Logger.InfoFormat("Task [{0}] stopping", task._name);
				task.Cancel();
				// Blocks with no timeout; if the task never reaches a terminal state this never
				// returns.
				task.IsEndedWait(); // Wait indefinitely for task to cancel
			}
		}

		public static void WaitForFinish(TaskDeprecated task)
		{
			if (task != null)
				task.IsEndedWait(); // Wait indefinitely for task to cancel
		}

		#endregion
	}
}
