using System.Windows.Input;
using CalneVio.Common.ViewModel;

namespace CalneVio.Media.ViewModel
{
	/// <summary>
	/// Media delete progress view-model.
	/// </summary>
	///
	internal class MediaDeleteProgressViewModel : IProgressViewModel
	{
		/// <summary>
		/// Plain fields with no change notification; a bound view reads progress values once unless
		/// the owner replaces the view-model.
		/// </summary>
		private readonly ICommand _cancelCommand;
		private readonly string   _description;
		/// <summary>
		/// The maximum is fixed at construction, while the current value can still be advanced
		/// through ProgressValue.
		/// </summary>
		private readonly int      _progressMax;
		private int _progressValue;
		/// <summary>
		/// Transcode progress, time remaining and operation start at their defaults (0 and null)
		/// until set.
		/// </summary>
		private int _transcodeProgress;
		private int _transcodeTimeRemaining;
		private string _operation;

		/// <summary>
		/// Create media delete progress view-model.
		/// </summary>
		/// <param name="progressValue">Progress value</param>
		/// <param name="progressMax">Maximum progress value</param>
		/// <param name="description">Description</param>
		/// <param name="cancelCommand">Cancel command</param>
		///
		public MediaDeleteProgressViewModel ( int progressValue, int progressMax, string description, ICommand cancelCommand )
		{
			_progressValue = progressValue;
			_progressMax = progressMax;
			_description = description;
			_cancelCommand = cancelCommand;
		}

		/// <summary>
		/// Gets description.
		/// </summary>
		public string Description
		{
			get { return _description; }
		}

		/// <summary>
		/// Gets cancel enabled state flag.
		/// </summary>
		public bool CancelEnabled
		{
			// Cancel is always offered for a delete, whatever state the command is in.
			get { return true; }
		}

		/// <summary>
		/// Gets cancel command.
		/// </summary>
		public ICommand CancelCommand
		{
			get { return _cancelCommand; }
		}

		/// <summary>
		/// Nothing checks that the value stays between zero and ProgressMaxValue.
		/// </summary>
		public int ProgressValue
		{
			get { return _progressValue; }
			set { _progressValue = value; }
		}

		public int ProgressMaxValue
		{
			get { return _progressMax; }
		}

		public int TranscodeProgress
		{
			get { return _transcodeProgress; }
			set { _transcodeProgress = value; }
		}

		public int TranscodeTimeRemaining
		{
			get { return _transcodeTimeRemaining; }
			set { _transcodeTimeRemaining = value; }
		}

		public string Operation
		{
			get { return _operation; }
			set { _operation = value; }
		}
	}
}
