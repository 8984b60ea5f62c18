using System.Windows.Input;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// A plain bindable holder for progress state; no range between min, value and max is enforced.
    /// </summary>
    public class ProgressViewModel : ViewModelBase, IProgressViewModel
    {
        #region Fields
        private string _description;
        private string _details;
        private bool _cancelEnabled;
        private ICommand _cancelCommand;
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

        public ProgressViewModel()
        {
        }
        #endregion

    }
}
