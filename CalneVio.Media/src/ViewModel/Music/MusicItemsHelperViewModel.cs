/*
 * Holds the state of the music sync controls: autofill selection, service usability, load-error
 * flag and unavailable reason. Its commands forward to a MusicItemsHelperController. The sync and
 * autofill commands can run only while the service is usable and the memory model has no task in
 * progress. Setting IsSyncServiceUsable asks WPF to re-evaluate those commands. A refresh-clicked
 * flag is set, then read and cleared, under a lock, so one reset reports a click exactly once.
 * Disposal releases the controller and the progress model.
 */
using System;
using System.Windows.Input;
using Torrora.Application.Logging;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Controllers;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers;
using CalneVio.Media.Controllers.Music;
using CalneVio.Media.Utils;
using CalneVio.Services.Interfaces.MessageBox;
using CalneVio.Services.Tasks;
using Torrora.Media.Music;
using Torrora.Media.Sync;

namespace CalneVio.Media.ViewModel.Music
{
    public class MusicItemsHelperViewModel : ViewModelBase
    {
        private bool _isAutofillSelected;
        private bool _isSyncServiceUsable;
        private bool _isServiceLoadError;
        private string _serviceUnavailableReason;
        private bool _refreshClicked;
        private readonly MusicItemsHelperController _controller;
        private readonly object _refreshClickedLock = new object();

        public MusicItemsHelperViewModel(MusicViewModel musicViewModel,
                                         MediaMemoryViewModel<MusicService> memoryViewModel,
                                         TaskWaitingStateHelper taskWaitingStateHelper)
            : base()
        {
            // Only the music view model is checked. memoryViewModel may be null, and
            // CanEnableSyncControls then reports the controls as not ready.
            Validate.ParamNotNull(musicViewModel, "musicViewModel");

            MusicViewModel = musicViewModel;
            _controller = new MusicItemsHelperController(this, taskWaitingStateHelper);

            MemoryModel = memoryViewModel;

            AutofillSelectionChangedCommand = new CommandBase(arg => _controller.OnAutofillSelectionChanged(IsAutofillSelected),
                                                              arg => CanEnableSyncControls());
            // Reads IsAutofillSelected when the command runs, not when it is created.
            SyncCommand = new CommandBase(arg => _controller.Sync(IsAutofillSelected, false),
                                          arg => CanEnableSyncControls());
            ProgressModel = new ProgressViewModel<SyncProgressController<MusicService>>();

            IsServiceLoadError = false;

            // The command parameter is cast to EventArgs; a parameter of any other type arrives as
            // null.
            EnableViewWaitingStateCommand = new CommandBase(args => _controller.EnableViewWaitingState(this, args as EventArgs));
            EnableViewNormalStateCommand = new CommandBase(args => _controller.EnableViewNormalState(this, args as EventArgs));
        }

        internal ICommand EnableViewWaitingStateCommand { get; private set; }
        internal ICommand EnableViewNormalStateCommand { get; private set; }
        public MusicViewModel MusicViewModel { get; private set; }
        public ICommand SyncCommand { get; private set; }
        public ProgressViewModel<SyncProgressController<MusicService>> ProgressModel { get; private set; }
        public MediaMemoryViewModel<MusicService> MemoryModel { get; private set; }
        public ICommand AutofillSelectionChangedCommand { get; private set; }

        public bool IsAutofillSelected
        {
            get { return _isAutofillSelected; }
            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                _isAutofillSelected = value;
                OnPropertyChanged("IsAutofillSelected");
            }
        }

        public string ServiceUnavailableReason
        {
            get { return _serviceUnavailableReason; }
            set
            {
                _serviceUnavailableReason = value;
                OnPropertyChanged("ServiceUnavailableReason");
            }
        }

        public bool IsSyncServiceUsable
        {
            get { return _isSyncServiceUsable; }
            set
            {
                _isSyncServiceUsable = value;
                OnPropertyChanged("IsSyncServiceUsable");
                // Without the requery, buttons bound to SyncCommand and
                // AutofillSelectionChangedCommand keep their old enabled state until WPF happens
                // to re-check them.
                RequeryCommandProperties();
            }
        }

        public bool IsServiceLoadError
        {
            get { return _isServiceLoadError; }
            set
            {
                _isServiceLoadError = value;
                OnPropertyChanged("IsServiceLoadError");
            }
        }

        public bool CanEnableSyncControls()
        {
            // For example, usable with a task in progress gives false, and a null MemoryModel
            // gives false whatever the service state.
            return IsSyncServiceUsable && (MemoryModel != null && !MemoryModel.IsTaskInProgress);
        }

        public void RequeryCommandProperties()
        {
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        public void SetRefreshClicked()
        {
            lock(_refreshClickedLock)
            {
                _refreshClicked = true;
            }
        }

        /// <summary>
        /// Reads and clears the flag in one locked step. Only the first call after any number of
        /// SetRefreshClicked calls returns true, so two clicks before a reset count once.
        /// </summary>
        public bool ResetRefreshClicked()
        {
            bool wasClicked;
            lock (_refreshClickedLock)
            {
                wasClicked = _refreshClicked;
                _refreshClicked = false;
            }
            return wasClicked;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _controller.Dispose();

                // Setting the property to null makes a later disposal skip the progress model.
                if (ProgressModel != null)
                {
                    ProgressModel.Dispose();
                    ProgressModel = null;
                }
            }

            base.Dispose(disposing);
        }
    }
}
