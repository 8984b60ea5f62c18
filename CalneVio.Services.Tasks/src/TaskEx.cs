/*
 * Extends the platform Task so it can be started after a delay. StartAfter arms a timer, and when
 * it elapses the handler calls Start and then tears the timer down. Each constructor calls
 * Initialize, which creates that timer and hooks Cancel to the token, so a cancel stops a timer
 * that has not fired yet. Disposing runs the same cleanup, and all checks and teardown of the
 * timer are done under a lock on it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

namespace CalneVio.Services.Tasks
{
	public class TaskEx : System.Threading.Tasks.Task
	{
		/// <summary>
		/// <see cref="TaskEx.StartAfter"/> has a minimum permitted delay, set by this property. Defaults to
		/// 2000 milliseconds, but may be overridden by the application as needed.
		/// </summary>
		public static double TaskDelayMinimumMillis = 2000d;

		private Timer _delayTimer;

		#region Constructors
		public TaskEx(Action action)
			:base(action)
		{
			Initialize();
		}

		public TaskEx(Action action, CancellationToken cancellationToken)
			: base(action, cancellationToken)
		{
			Initialize(cancellationToken);
		}
		 
		public TaskEx(Action action, TaskCreationOptions creationOptions)
			: base(action, creationOptions)
		{
			Initialize();
		}

		public TaskEx(Action action, CancellationToken cancellationToken, TaskCreationOptions creationOptions)
			: base(action, cancellationToken, creationOptions)
		{
			Initialize(cancellationToken);
		}

		public TaskEx(Action<object> action, object state)
			: base(action, state)
		{
			Initialize();
		}

		public TaskEx(Action<object> action, object state, CancellationToken cancellationToken)
			: base(action, state, cancellationToken)
		{
			Initialize(cancellationToken);
		}

		public TaskEx(Action<object> action, object state, TaskCreationOptions creationOptions)
			: base(action, state, creationOptions)
		{
			Initialize();
		}

		public TaskEx(Action<object> action, object state, CancellationToken cancellationToken, TaskCreationOptions creationOptions)
			: base(action, state, cancellationToken, creationOptions)
		{
			Initialize(cancellationToken);
		}
		#endregion
		
		private void Initialize(CancellationToken cancellationToken = new CancellationToken())
		{
			_delayTimer = new Timer();
			_delayTimer.Elapsed += OnDelayTimerElapsed;
			// With the default token this registration never runs, so only constructors given a
			// token can stop the delay timer.
			cancellationToken.Register(Cancel);
		}

		public void StartAfter(TimeSpan delay)
		{
			// The delay is floored at TaskDelayMinimumMillis; for example, asking for 500 ms with
			// the default of 2000 gives a 2000 ms interval.
			_delayTimer.Interval = Math.Max(TaskDelayMinimumMillis, delay.TotalMilliseconds);
			_delayTimer.AutoReset = true;
			_delayTimer.Start();
		}

		private void Cancel()
		{
			// If the delay timer is in use, ensure its disposed
			lock (_delayTimer)
			{
				if (_delayTimer.Enabled)
					_delayTimer.Stop();
			}
		}

		private void OnDelayTimerElapsed(object sender, ElapsedEventArgs e)
		{
			CleanupDelayTimer();
		}

		private void CleanupDelayTimer()
		{
			lock (_delayTimer)
			{
				// Only an enabled timer leads to Start, so once Cancel has stopped it or an
				// earlier cleanup has run, nothing further happens.
				if (_delayTimer.Enabled)
				{
					Start();

					// Cleanup the timer
					_delayTimer.Elapsed -= OnDelayTimerElapsed;
					_delayTimer.Stop();
					_delayTimer.Close();
					_delayTimer.Dispose();
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				CleanupDelayTimer();

			base.Dispose(disposing);
		}
	}
}
