/*
 * Holds progress state for binding. Each setter stores its value and raises PropertyChanged under
 * the property's name. CancelEnabled also raises CanBeCancelled and prompts WPF to requery
 * commands. Cancel forwards to CancelCommand when that command exists and accepts the sender.
 * ProgressWeight is a fixed 1, and ProgressPercentage is kept apart from the min, value and max.
 */
using System.Windows.Input;
using Torrora.Common.Utilities;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// A plain bindable holder for progress state; no range between min, value and max is enforced.
    /// </summary>
    public class ProgressViewModel : ViewModelBase, IProgressViewModel, INotifyProgress
    {
        #region Fields
        private string _description;
        private string _details;
        private bool _cancelEnabled;
        private ICommand _cancelCommand;
        /// <summary>
        /// Value, max and min all start at 0 until a caller sets them.
        /// </summary>
        private int _progressValue;
        private int _progressMaxValue;
        private int _progressMinValue;
        #endregion

        #region Properties

        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                _description = value;
                // PropertyChanged is raised even when the new value equals the old one, so
                // bindings refresh on every assignment.
                OnPropertyChanged("Description");
            }
        }

        public string Details
        {
            get
            {
                return _details;
            }

            set
            {
                _details = value;
                OnPropertyChanged("Details");
            }
        }

        public bool CancelEnabled
        {
            get
            {
                return _cancelEnabled;
            }

            set
            {
                _cancelEnabled = value;
                OnPropertyChanged("CancelEnabled");
                // CanBeCancelled has no setter and is derived from CancelEnabled, so its change
                // must be announced here, or bindings to it would keep showing the old state.
                OnPropertyChanged("CanBeCancelled");
                // Asks WPF to requery CanExecute, so commands whose enablement depends on
                // CancelEnabled refresh without waiting for user input.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand;
            }

            set
            {
                _cancelCommand = value;
                // Replacing the command does not request a CanExecute requery, unlike a change to
                // CancelEnabled.
                OnPropertyChanged("CancelCommand");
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
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        public int ProgressMaxValue
        {
            get
            {
                return _progressMaxValue;
            }

            set
            {
                _progressMaxValue = value;
                OnPropertyChanged("ProgressMaxValue");
            }
        }

        public int ProgressMinValue
        {
            get
            {
                return _progressMinValue;
            }

            set
            {
                _progressMinValue = value;
                OnPropertyChanged("ProgressMinValue");
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Nothing is initialized here, so strings start null, flags false and numbers 0.
        /// </summary>
        public ProgressViewModel()
        {
        }
        private string _descriptionBody;

        public string DescriptionBody
        {
            get
            {
                return _descriptionBody;
            }

            set
            {
                _descriptionBody = value;
                OnPropertyChanged("DescriptionBody");
            }
        }

        private string _toastDescription;

        public string ToastDescription
        {
            get
            {
                return _toastDescription;
            }

            set
            {
                _toastDescription = value;
                OnPropertyChanged("ToastDescription");
            }
        }

        private long _estimatedTimeToCompletion;

        public long EstimatedTimeToCompletion
        {
            get
            {
                return _estimatedTimeToCompletion;
            }

            set
            {
                _estimatedTimeToCompletion = value;
                // The value is stored as given, with no unit conversion or check here.
                OnPropertyChanged("EstimatedTimeToCompletion");
            }
        }

        private double _progressPercentage;

        public double ProgressPercentage
        {
            get
            {
                return _progressPercentage;
            }

            set
            {
                _progressPercentage = value;
                // Nothing here computes this from ProgressValue and the bounds, so callers keep
                // them in step. For example, a value of 5 with a max of 10 leaves the percentage
                // at whatever was last set.
                OnPropertyChanged("ProgressPercentage");
            }
        }

        /// <summary>The share of this progress in a combined progress.</summary>
        public double ProgressWeight
        {
            get
            {
                // This is a constant, and no other property of this object changes it.
                return 1;
            }
        }

        public bool CanBeCancelled
        {
            get
            {
                // This checks only CancelEnabled, not CancelCommand, so it can be true while
                // CancelCommand is null; Cancel then does nothing.
                return CancelEnabled;
            }
        }

        /// <summary>Runs the cancel command.</summary>
        public void Cancel(object sender)
        {
            // The sender is the parameter to both CanExecute and Execute. A null command, or one
            // whose CanExecute rejects the sender, makes the call a no-op.
            if (CancelCommand != null && CancelCommand.CanExecute(sender))
            {
                CancelCommand.Execute(sender);
            }
        }

        #endregion

    }
}
