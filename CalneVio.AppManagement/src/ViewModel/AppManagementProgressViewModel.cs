/*
 * Runs a modal progress dialog for an app install and feeds it values to bind to. ShowView resets
 * the state, opens the dialog and blocks until it closes. CloseView can close the dialog from
 * elsewhere while it is open. Setting CurrentProgress turns it into a fraction of TotalProgress,
 * stored in ProgressValue, so TotalProgress must be set first. Setting IsInstall to false marks
 * completion: the bar fills, the complete label is set and the three visibility properties flip.
 */
namespace CalneVio.AppManagement.ViewModel
{
    using System.Windows;
    using CalneVio.AppManagement.Resources;
    using CalneVio.AppManagement.View;
    using CalneVio.Common.ViewModel;

    /// <summary>
    /// 
    /// </summary>
    public class AppManagementProgressViewModel : ViewModelBase
    {
        /// <summary>
        /// The progress view
        /// </summary>
        private AppManagementProgressView _view;

        private bool _isInstall;
        private string _installTask;
        private string _rebootTask;
        private string _taskDescription;

        /// <summary>
        /// The current progress step
        /// </summary>
        public double _currentProgress;
        private double _progressValue;

        public bool IsInstall
        {
            get
            {
                return _isInstall;
            }

            set
            {
                _isInstall = value;

                // False means the install has finished, so the bar is forced to full (1.0)
                // whatever CurrentProgress was.
                if (!_isInstall)
                {
                    ProgressValue = 1.0;
                    //When install is done, show the complete label
                    InstallTask = Language.AppComplete;
                }

                // The Show properties are worked out from IsInstall and have no setters, so these
                // notifications are the only way bound views learn that they changed.
                OnPropertyChanged("IsInstall");
                OnPropertyChanged("ShowInstall");
                OnPropertyChanged("ShowInstallComplete");
                OnPropertyChanged("ShowReboot");
            }
        }

        public string InstallTask
        {
            get
            {
                return _installTask;
            }
            set
            {
                _installTask = value;
                OnPropertyChanged("InstallTask");
            }
        }

        public string RebootTask
        {
            get
            {
                return _rebootTask;
            }
            set
            {
                _rebootTask = value;
                OnPropertyChanged("RebootTask");
            }
        }

        public string TaskDescription
        {
            get
            {
                return _taskDescription;
            }
            set
            {
                _taskDescription = value;
                OnPropertyChanged("TaskDescription");
            }
        }

        /// <summary>
        /// Gets or sets the task total.
        /// </summary>
        /// <value>The task total.</value>
        public double TotalProgress { get; set; }
        /// <summary>
        /// Gets or sets the task current.
        /// </summary>
        /// <value>The task current.</value>
        public double CurrentProgress
        {
            get
            {
                return _currentProgress;
            }

            set
            {
                _currentProgress = value;
                // A zero total would divide by zero, so the bar is shown empty instead.
                if (TotalProgress == 0)
                {
                    ProgressValue = 0;
                    return;
                }

                // A value past the total empties the bar rather than capping it at full. For
                // example, with a total of 200, a current of 50 gives 0.25 but a current of 250
                // gives 0.
                if (_currentProgress > TotalProgress)
                {
                    ProgressValue = 0;
                    return;
                }
                ProgressValue = _currentProgress / TotalProgress;
            }
        }

        public double ProgressValue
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

        /// <summary>
        /// ShowInstall and ShowInstallComplete always take opposite values, so only one of the two
        /// labels shows.
        /// </summary>
        public Visibility ShowInstall
        {
            get
            {
                if (IsInstall == false)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility ShowInstallComplete
        {
            get
            {
                if (IsInstall == false)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility ShowReboot
        {
            get
            {
                if (IsInstall == false)
                {
                    return Visibility.Visible;
                }
                // Hidden rather than Collapsed keeps the reboot area's layout space while the
                // install runs, so the dialog does not resize when it appears.
                return Visibility.Hidden;
            }
        }

        public void Reset()
        {
            // Setting IsInstall to true leaves ProgressValue alone, so the next line clears a full
            // bar left over from the last run.
            this.IsInstall = true;
            this.ProgressValue = 0;
            this.InstallTask = null;
            this.RebootTask = null;
        }

        /// <summary>
        /// Shows the view.
        /// </summary>
        /// <returns>true if update is completed successfully.</returns>
        public bool ShowView(Window owner)
        {
            var result = true;
            Reset();

            _view = new AppManagementProgressView(this);
            _view.Owner = owner;
            // Blocks until the dialog closes, whether the user closes it or CloseView does.
            _view.ShowDialog();

            // DialogResult is nullable, and only an explicit false counts as failure. A dialog
            // closed without setting it (null) still returns true.
            if (_view.DialogResult == false)
            {
                result = false;
            }

            // Clearing the reference makes CloseView do nothing once the dialog has returned.
            _view = null;
            return result;
        }

        public void CloseView()
        {
            if (_view != null)
            {
                this._view.Close();
            }
        }
    }
}
