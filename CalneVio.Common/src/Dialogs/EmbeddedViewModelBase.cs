using System;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.Dialogs
{
	public abstract class DesktopEmbeddedViewModelBase : ViewModelBase
	{
		/// <summary>
		/// Raised when the ViewModel is completed.
		/// </summary>
		public event EventHandler OnFinished;

		/// <summary>
		/// Derived classes must implement UniqueId property.
		/// This property is equal to the IDialogService dialog identifier
		/// used to launch the DesktopEmbedded Dialog.
		/// </summary>
		public abstract string UniqueId { get; set; }

		/// <summary>
		/// Derived classes must implement Abort in order to handle the application
		/// forcibly closing the dialog.
		/// </summary>
		public abstract void Abort();

		/// <summary>
		/// Raises OnFinished event. Derived classes must
		/// call this when their result has been determined.
		/// </summary>
		protected virtual void RaiseOnFinishedEvent()
		{
			Eventer.Raise(this, OnFinished);
		}
	}

	/// <summary>
	/// ResultType is constrained to a value type so Result can be nullable, letting null mean
	/// aborted or not yet set.
	/// </summary>
	public abstract class DesktopEmbeddedResultViewModelBase<ResultType> : DesktopEmbeddedViewModelBase where ResultType : struct
	{
		#region Delegates, etc.

		/// <summary>
		/// Callback delegate definition for when the dialog completes.
		/// Note that the result may be null if the dialog was aborted.
		/// </summary>
		public delegate void OnCompleteDelegate(DesktopEmbeddedResultViewModelBase<ResultType> sender, ResultType? result);
		protected OnCompleteDelegate _onCompleteDelegate;

		#endregion

		#region Public Properties

		/// <summary>
		/// The result to be returned by the DesktopEmbedded Dialog.
		/// This should only ever be get and set once!
		/// </summary>
		public ResultType? Result
		{
			get
			{
				return _result;
			}
			set
			{
				// The result may be set only once, because each set raises OnFinished and calls
				// the completion delegate; a second set throws.
				if (_aborted)
				{
					return;
				}
				if (_resultSet)
				{
					throw new InvalidOperationException("Result already set");
				}
				_resultSet = true;
				_result = value;
				// OnFinished is raised before the completion delegate, so listeners of the event
				// see the finish before the caller receives the result.
				RaiseOnFinishedEvent();
				// The constructor stores the delegate without a null check, so a null delegate
				// throws here after the result is already recorded.
				_onCompleteDelegate(this, _result);
			}
		}
		private bool _resultSet = false;
		private bool _aborted = false;
		private ResultType? _result = null;

		#endregion

		#region Public Methods

		/// <summary>
		/// Gracefully abort the operation and shut down the dialog.
		/// </summary>
		public override void Abort()
		{
			// Abort does nothing once a result is set, and a later Result set is ignored, so the
			// dialog finishes only once.
			if (_resultSet)
			{
				return;
			}
			_resultSet = true;
			_aborted = true;
			RaiseOnFinishedEvent();
			// A null result tells the caller the dialog was aborted rather than completed.
			_onCompleteDelegate(this, null);
		}

		#endregion

		#region Construction

		/// <summary>
		/// Constructor that takes a callback delegate to call when the view completes.
		/// </summary>
		/// <param name="completeDelegate">The callback delegate object to call.</param>
		protected DesktopEmbeddedResultViewModelBase(OnCompleteDelegate completeDelegate)
		{
			_onCompleteDelegate = completeDelegate;
		}

		#endregion
	}
}
