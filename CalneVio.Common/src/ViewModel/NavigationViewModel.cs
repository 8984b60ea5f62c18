/*
 * Holds the state of a wizard's navigation bar: visibility and enabled flags for Finish, Cancel
 * and Next, the delegates run for each, and the command list shown as navigation actions. The
 * constructor ties it to a required wizard window and sets Cancel and Finish enabled with Next
 * off. NextEnabled also pushes its value into the Metadata of the command named Next, so that
 * command must already be in NavigationActions when the flag is set. Subclasses refine validity
 * through IsValid and PreNavigate, and hook window load through OnLoaded.
 */
using System.Collections.ObjectModel;
using Torrora.Common.Utilities;
using CalneVio.Common.View;

namespace CalneVio.Common.ViewModel
{
    public class NavigationViewModel : ViewModelBase
    {
        #region Constants

        /// <summary>
        /// Matched by ordinal string equality against each command's DisplayName; a command under
        /// any other name is not updated.
        /// </summary>
        const string NextDisplayName = "Next";
        #endregion

        #region Fields

        bool _canFinish;
        bool _canCancel;
        bool _finishEnabled;
        bool _cancelEnabled;
        bool _supressCancel;

        bool _canNext;
        bool _nextEnabled;
        string _title;
        #endregion // Fields

        #region Constructors

        public NavigationViewModel(WizardWindow wizardWindow)
        {
            Validate.ParamNotNull(wizardWindow, "wizardWindow");
            this.WizardWindow = wizardWindow;

            // CanFinish, CanNext and NextEnabled are left at false, so a page must turn Finish and
            // Next on itself.
            CanCancel = true;
            IsValid = true;
            SupressCancel = false;

            FinishEnabled = true;
            CancelEnabled = true;

            this.NavigationActions = new ObservableCollection<CommandViewModel>();
        }

        #endregion

        #region Properties

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public ObservableCollection<CommandViewModel> NavigationActions { get; private set; }

        public WizardWindow WizardWindow { get; private set; }

        public bool CanFinish
        {
            get
            {
                return _canFinish;
            }
            set
            {
                _canFinish = value;
                OnPropertyChanged("CanFinish");
            }
        }

        public bool FinishEnabled
        {
            get
            {
                return _finishEnabled;
            }
            set
            {
                _finishEnabled = value;
                OnPropertyChanged("FinishEnabled");
            }
        }

        public FinishDelegate FinishDelegate { get; set; }

        public bool CanCancel
        {
            get
            {
                return _canCancel;
            }
            set
            {
                _canCancel = value;
                OnPropertyChanged("CanCancel");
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
            }
        }

        public bool SupressCancel
        {
            get
            {
                return _supressCancel;
            }
            set
            {
                _supressCancel = value;
                OnPropertyChanged("SupressCancel");
            }
        }

        public bool CanNext
        {
            get
            {
                return _canNext;
            }
            set
            {
                _canNext = value;
                OnPropertyChanged("CanNext");
            }
        }

        public bool NextEnabled
        {
            get
            {
                return _nextEnabled;
            }
            set
            {
                _nextEnabled = value;
                // The Next command's Metadata receives the same value as NextEnabled.
                if (!_nextEnabled)
                {
                    SetIsEnabledValue(false);
                }
                else
                {
                    SetIsEnabledValue(true);
                }
                OnPropertyChanged("NextEnabled");
            }
        }

        public CancelDelegate CancelDelegate { get; set; }

        /// <summary>
        /// Updates only the first command named Next and stops. If none is present yet, nothing
        /// changes, and a command added later keeps its own Metadata.
        /// </summary>
        private void SetIsEnabledValue(bool _value)
        {
            foreach (CommandViewModel Command in NavigationActions)
            {
                if (Command.DisplayName == NextDisplayName)
                {
                    Command.Metadata = _value;
                    break;
                }
            }
        }

        public NextDelegate NextDelegate { get; set; }

        public bool IsValid { get; protected set; }

        public string ForwardingAction { get; protected set; }
        #endregion

        #region Methods

        /// <summary>
        /// Returns IsValid, which the constructor sets to true, so the base allows navigation until
        /// a subclass clears IsValid or overrides this.
        /// </summary>
        public virtual bool PreNavigate()
        {
            return this.IsValid;
        }

        public virtual void OnLoaded()
        {
        }

        /// <summary>
        /// Drops the window reference only on explicit disposal, then lets the base class finish
        /// its own cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.WizardWindow = null;
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
