/*
 * Progress state for the certificate sync screen: bindable texts, a value and maximum kept in step
 * with a fraction, and cancel and complete events for listeners. The cancel command can run only
 * while CancelEnabled is true, and then raises CancelEvent; Finish raises CompleteEvent. Reset
 * restores the default texts and a 0-of-100 range.
 */
using System.Windows.Input;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.CertSync.Resources;

namespace CalneVio.CertSync.ViewModel
{
	public class CertSyncProgressViewModel : ViewModelBase, IProgressViewModel
	{
		public delegate void CancelEventHandler(object sender);
		public event CancelEventHandler CancelEvent;

		public delegate void CompleteEventHandler(object sender);
		public event CompleteEventHandler CompleteEvent;

		private readonly ICommand _cancelCommand;
		private string _description;
		private string _operation;
		private bool _cancelEnabled;
		private int _progressValue;
		private int _progressMaxValue;
		private double _progressPercentage;
		public string _syncContent;
		private string _explanation;

		public string SyncContent
		{
			get { return _syncContent; }
			set
			{
				_syncContent = value;
				OnPropertyChanged("SyncContent");
			}
		}

		public CertSyncProgressViewModel()
		{
			_cancelCommand =
				new CommandBase(
					p =>
					{
						// With no handler attached, cancelling does nothing.
						if (CancelEvent != null)
							CancelEvent(this);
					},
					p => CancelEnabled);

			Reset();
		}

		public void Reset()
		{
			// Only SyncContent goes through its setter here, so it is the one reset value that
			// raises a change notification.
			SyncContent = Language.CertificatesSync;
			_description = Language.ProgressDefaultMessage;
			_explanation = Language.Processing;
			_operation = "";
			_progressValue = 0;
			_progressMaxValue = 100;
			_progressPercentage = 0;
		}

		public void Finish()
		{
			if (CompleteEvent != null)
				CompleteEvent(this);
		}

		public double ProgressPercentage
		{
			get { return _progressPercentage; }
			set
			{
				_progressPercentage = value;
				// ProgressPercentage is a fraction of the maximum: with a maximum of 100, 0.25
				// gives a value of 25, and a negative fraction gives 0.
				_progressValue = _progressPercentage < 0 ? 0 : (int)(_progressPercentage * _progressMaxValue);
				OnPropertyChanged("ProgressPercentage");
				OnPropertyChanged("ProgressValue");
			}
		}

		public ICommand CancelCommand
		{
			get { return _cancelCommand; }
		}

		public bool CancelEnabled
		{
			get { return _cancelEnabled; }
			set { _cancelEnabled = value; }
		}

		public string Description
		{
			get { return _description; }
			set
			{
				_description = value;
				OnPropertyChanged("Description");
			}
		}

		public string Operation
		{
			get { return _operation; }
			set
			{
				_operation = value;
				OnPropertyChanged("Operation");
			}
		}

		public string Explanation
		{
			get { return _explanation; }
			set
			{
				_explanation = value;
				OnPropertyChanged("Explanation");
			}
		}

		public int ProgressMaxValue
		{
			get { return _progressMaxValue; }
			set
			{
				// A negative maximum is stored as 0.
				_progressMaxValue = value < 0 ? 0 : value;
				OnPropertyChanged("ProgressMaxValue");
			}
		}

		public int ProgressValue
		{
			get { return _progressValue; }
			set
			{
				// Clamps to 0..max and derives the fraction: with a maximum of 200, 50 gives 0.25,
				// and 300 is held at 200, giving 1.0.
				_progressValue = value < 0 ? 0 : value > _progressMaxValue ? _progressMaxValue : value;
				_progressPercentage = _progressValue <= 0 ? 0 : _progressValue / (double)(_progressMaxValue > 0 ? _progressMaxValue : _progressValue);
				OnPropertyChanged("ProgressValue");
			}
		}

		public int TranscodeProgress
		{
			get { return 0; }
		}

		public int TranscodeTimeRemaining
		{
			get { return 0; }
		}
	}
}
