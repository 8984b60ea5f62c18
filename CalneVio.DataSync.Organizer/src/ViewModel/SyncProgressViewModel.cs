/*
 * Holds the state of a progress dialog: a description, operation text, a progress value with its
 * maximum, and a fraction kept in step with the value. Setting either the value or the fraction
 * recomputes the other and raises change notifications for both. The cancel command raises
 * CancelEvent while CancelEnabled is true, and Finish raises CompleteEvent for whoever shows the
 * dialog.
 */
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.Organizer.Resources;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class SyncProgressViewModel : ViewModelBase, IProgressViewModel
    {
        private System.Windows.Input.ICommand _cancelCommand;
        private string _description;
        private string _operation;
        private bool _cancelEnabled;
        private int _progressValue;
        private int _progressMaxValue;
        private double _progressPercentage;

        public delegate void CancelEventHandler(object sender);
        public event CancelEventHandler CancelEvent;
        public delegate void CompleteEventHandler(object sender);
        public event CompleteEventHandler CompleteEvent;

        public SyncProgressViewModel()
        {
            _cancelCommand = new CommandBase(
                p => CancelEvent(this),
                p => CancelEnabled);

            Reset();
        }

        public void Reset()
        {
            // The fields are set directly, so Reset raises no change notifications and bindings
            // read earlier are not refreshed.
            _description = Language.ProgressDefaultMessage;
            _operation = "";
            _cancelEnabled = true;
            _progressValue = 0;
            _progressMaxValue = 100;
            _progressPercentage = 0;
        }

        public void Finish()
        {
            if (CompleteEvent != null)
            {
                CompleteEvent(this);
            }
        }

        public double ProgressPercentage
        {
            get
            {
                return _progressPercentage;
            }

            set
            {
                _progressPercentage = value;
                // The fraction is scaled by the maximum and truncated, so 0.255 with a maximum of
                // 100 gives 25 and a negative fraction gives 0; the stored fraction itself is not
                // clamped.
                _progressValue = _progressPercentage < 0 ? 0 : (int)(_progressPercentage * _progressMaxValue);
                OnPropertyChanged("ProgressPercentage");
                OnPropertyChanged("ProgressValue");
            }
        }

        public System.Windows.Input.ICommand CancelCommand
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
        public int ProgressMaxValue
        {
            get { return _progressMaxValue; }
            set 
            { 
                // A negative maximum becomes 0; the value and fraction stay as they are until one
                // of them is set again.
                _progressMaxValue = value < 0 ? 0 : value;
                OnPropertyChanged("ProgressMaxValue");
            }
        }
        public int ProgressValue
        {
            get 
            { 
                return _progressValue; 
            }

            set
            {
                // The value is clamped to the range 0 to the maximum, so with a maximum of 200,
                // 250 becomes 200 and -5 becomes 0. The fraction is then value over maximum, so 50
                // of 200 gives 0.25; a maximum of 0 forces the value to 0 and so the fraction to
                // 0.
                _progressValue = value < 0 ? 0 : (value > _progressMaxValue ? _progressMaxValue : value);

                // See part of the invariant for ProgressPercentage
                // which states that when one is changed the other also changes
                _progressPercentage = _progressValue <= 0 ? 0 : (double)_progressValue / (_progressMaxValue > 0 ? _progressMaxValue : _progressValue);

                OnPropertyChanged("ProgressValue");
                OnPropertyChanged("ProgressPercentage");
            }
        }

        public int TranscodeProgress
        {
            get
            {
                // Always 0 in this view model.
                return 0;
            }
        }

        public int TranscodeTimeRemaining
        {
            get
            {
                return 0;
            }
        }
    }
}
