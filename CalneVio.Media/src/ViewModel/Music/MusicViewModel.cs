/*
 * MusicViewModel backs the music feature screen. It builds a memory model, a MusicController, one
 * shared MusicItemsHelperViewModel and four MusicItemsViewModel panes, and exposes one pane as
 * ActiveContent, whose filter text is read and written through FilterString. Changing
 * SelectionMode can first ask the user about pending selections, and only then passes the new mode
 * to the controller. SyncCommand forwards to the helper's sync command but adds its own enablement
 * checks. The refresh command is wrapped so content is disabled and the helper is told of the
 * click before the inherited refresh runs, and Dispose releases the controllers, helper,
 * collections and tracks panes and memory model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using JetBrains.Annotations;
using Microsoft.Practices.Composite.Presentation.Commands;
using Torrora.Application.Utilities.Configuration;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.ViewModel;
using CalneVio.Common.Configuration;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Services;
using CalneVio.Common.Utilities;
using CalneVio.Common.ViewModel.Helpers;
using CalneVio.Media.Controllers;
using CalneVio.Media.Controllers.Music;
using CalneVio.Media.Controllers.FileSystem;
using CalneVio.Media.ViewModel.Music;
using CalneVio.Media.ViewModel.Presets;
using CalneVio.Services.Configuration;
using Torrora.Media.Device.Helper;
using Torrora.Application.Logging;
using CalneVio.Common.Resources;
using Torrora.Common.Utilities.Threading;
using Torrora.Media.Sync;
using CalneVio.Media.ViewModel;

namespace CalneVio.Media.ViewModel.Music
{
    /// <summary>
    /// View model for MusicViewModel.
    /// </summary>
    public sealed class MusicViewModel : MediaFeatureViewModel
    {
        #region Fields

        /// <summary>
        /// Created with this view model; the constructor reads its TaskWaitingStateHelper to build
        /// the helper, the SelectionMode setter sends it each new mode, and Dispose releases it.
        /// </summary>
        private readonly MusicController _controller;
        /// <summary>
        /// Mobile-side controller for the music service, created after SyncCommand is in place and
        /// disposed next to _controller.
        /// </summary>
        private readonly MobileMediaController<IMusicService> _mobileController;

        /// <summary>
        /// Whichever pane is currently shown, or null; FilterString and the pending-selections
        /// check in SelectionMode both test for null before using it.
        /// </summary>
        private MusicItemsViewModel _activeContent;
        private MusicItemsViewModel _collectionsContent;
        private MusicItemsViewModel _tracksContent;
        private MusicItemsViewModel _noMusicContent;
        private MusicItemsViewModel _allMusicContent;

        private ICommand _syncCommand;
        private System.Windows.Forms.Integration.WindowsFormsHost _wmpInstance;

        /// <summary>
        /// Paired with _selectionModeSet so the first assignment runs the full setter even when the
        /// value equals the enum's default.
        /// </summary>
        private MusicSelectionMode _selectionMode;
        //Indicates if the selection mode has been explicitly set
        private bool _selectionModeSet;

        private string _informationText;
        private bool _informationDismissed;
        /// <summary>
        /// Set in the SelectionMode setter to the previous _selectionModeSet value, so it is false
        /// after the first mode is set and true after any later change; the refresh command clears
        /// it.
        /// </summary>
        private bool _informationRefreshFlag;
        #endregion


        #region Constructors

        /// <summary>
        /// Internal constructor for <see cref="MusicViewModel"/>.
        /// </summary>
        internal MusicViewModel()
        {
            // Content starts disabled, and SyncCommand's CanExecute requires IsContentEnabled, so
            // sync is unavailable until something enables the content; the refresh command
            // disables it again.
            IsContentEnabled = false;

            // Memory Module
            MemoryModel = new MediaMemoryViewModel<MusicService>(Language.___Music);
            // Must come before the helper is built, because the helper takes
            // _controller.TaskWaitingStateHelper.
            _controller = new MusicController(this);

            // MusicItemsHelperViewModel
            MusicItemsHelperViewModel = new MusicItemsHelperViewModel(this, MemoryModel, _controller.TaskWaitingStateHelper);            
            
            //create content items
            var collectionsContext = new CollectionsViewModel();
            // The same CollectionsViewModel instance backs this pane and is also passed to the
            // IndividualSelectionViewModel behind TracksContent, so both panes share one
            // collections context; every pane shares MusicItemsHelperViewModel.
            CollectionsContent = new MusicItemsViewModel(collectionsContext, MusicItemsHelperViewModel);
            AllMusicContent = new MusicItemsViewModel(new AllMusicViewModel(), MusicItemsHelperViewModel);
            NoMusicContent = new MusicItemsViewModel(new NoMusicViewModel(), MusicItemsHelperViewModel);
            TracksContent = new MusicItemsViewModel(new IndividualSelectionViewModel(collectionsContext, MusicItemsHelperViewModel), MusicItemsHelperViewModel);        
        
            // The discovery screen is constructed and then initialized as a separate step.
            DiscoveryScreenViewModel = new MusicDiscoveryScreenViewModel(BBMusicSyncAPI.Resolver, this);
            DiscoveryScreenViewModel.Initialize();

            //Sync Command
            SyncCommand = new CommandBase(arg => MusicItemsHelperViewModel.SyncCommand.Execute(null),
                                          arg => (IsFeatureSupported && IsContentEnabled && !MusicItemsHelperViewModel.IsServiceLoadError && MusicItemsHelperViewModel.SyncCommand.CanExecute(null)));

            // Created after SyncCommand, so the mobile controller sees a populated command when it
            // is constructed.
            _mobileController = new MobileMediaController<IMusicService>(this);

            // Reads base.RefreshServiceCommand and replaces it with a wrapped version, so it must
            // run once, after the base command exists.
            CreateRefreshServiceCommand();

            // Written to the field directly, so no PropertyChanged is raised during construction;
            // the information label starts dismissed.
            _informationDismissed = true;
        }

        #endregion       

        #region Properties

        /// <summary>
        /// Get the memory model for music
        /// </summary>
        public MediaMemoryViewModel<MusicService> MemoryModel { get; private set; }

        /// <summary>
        /// Gets or sets the selection mode.
        /// </summary>
        public MusicSelectionMode SelectionMode
        {
            [TorroraErrorHandling]
            get
            {
                return _selectionMode;
            }
            [TorroraErrorHandling]
            set
            {
                // Skips the work when the same mode is set again, except on the very first
                // assignment. Example: the first set to a value equal to the current field still
                // runs, because _selectionModeSet is false.
                if (_selectionMode != value || !_selectionModeSet)
                {
                    // The information label is dismissed before the warning is shown, so it stays
                    // dismissed even if the user then cancels.
                    InformationDismissed = true;
                    //Show warning if there are pending selections.
                    if (ActiveContent != null && ActiveContent.HasPendingSelections)
                    {
                        // The warning appears only when ActiveContent has pending selections and
                        // the machine-level ShowPendingSelectionsWarning setting (default true
                        // when absent) is on.
                        bool displayMsg = SimpleConfiguration.GetSetting(
                        MediaSyncApplication.Resolver,
                        MediaConfiguration.MediaSection,
                        ConfigurationLevel.Machine,
                        MediaConfiguration.ShowPendingSelectionsWarning,
                        true);

                        if (displayMsg)
                        {
                            DesktopMessageBoxViewModel dialog =
                                new DesktopMessageBoxViewModel(MessageBoxButton.OKCancel)
                                {
                                    MessageText = Language.___SelectionsPendingTitle,
                                    ExplanationText = Language.___SelectionsPendingDescription,
                                    CheckField = Language.DoNotShowMessageAgain,
                                    Image = "/CalneVio.Media;Component/Resources/Warning.png"
                                };

                            dialog.SetDialogStyle(DialogStyle.FixedSize);

                            var notifier = MediaSyncApplication.Resolver.Resolve<DialogMessageNotifier>();
                            // Blocks until the user answers and returns which button was pressed.
                            MessageBoxResult answer = notifier.RaiseDesktopMessageBox(dialog);

                            // On Cancel the stored mode is left unchanged. PropertyChanged is
                            // queued on the dispatcher instead of raised inline, so it fires after
                            // this setter returns and a bound control can reread the old mode.
                            if (answer == MessageBoxResult.Cancel)
                            {
                                Dispatcher.BeginInvoke(new Action(() => OnPropertyChanged("SelectionMode")));
                                return;
                            }
                            else
                            {
                                // Only when the user chooses OK with the "do not show again" box
                                // ticked is the setting committed as false, which suppresses the
                                // prompt on later changes.
                                if (dialog.CheckFieldState)
                                {
                                    SimpleConfiguration.CommitSetting(
                                    MediaSyncApplication.Resolver,
                                    MediaConfiguration.MediaSection,
                                    ConfigurationLevel.Machine,
                                    MediaConfiguration.ShowPendingSelectionsWarning,
                                    false);
                                }
                            }
                        }
                    }                    
                    
                    _informationRefreshFlag = _selectionModeSet;
                    _selectionMode = value;
                    _selectionModeSet = true;
                    // The controller receives the new mode before listeners are notified through
                    // PropertyChanged.
                    _controller.ChangeMusicSelectionMode(_selectionMode);
                    OnPropertyChanged("SelectionMode");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the refresh layout flag is set to true or false.
        /// </summary>
        internal bool InformationRefreshFlag
        {
            get
            {
                return _informationRefreshFlag;
            }
            set
            {
                _informationRefreshFlag = value;
            }
        }

        /// <summary>
        /// Get or Set the display flag of the Music Collection Information 
        /// Label. If dismissed the a value of True will populate this flag.
        /// </summary>
        public bool InformationDismissed
        {
            [TorroraErrorHandling]
            get
            {
                return _informationDismissed;
            }
            [TorroraErrorHandling]
            set
            {
                // PropertyChanged fires only on an actual change.
                if (_informationDismissed != value)
                {
                    _informationDismissed = value;
                    OnPropertyChanged("InformationDismissed");
                }
            }
        }

        /// <summary>
        /// Get or Set the Information text that would be displayed in the 
        /// Music Collection Information Label 
        /// </summary>
        public string InformationText
        {
            [TorroraErrorHandling]
            get
            {
                return _informationText;
            }
            [TorroraErrorHandling]
            set
            {
                // Unlike InformationDismissed, this raises PropertyChanged on every set, even when
                // the text is the same.
                _informationText = value;
                OnPropertyChanged("InformationText");
            }
        }

        ///<summary>
        /// Gets the sync command.
        /// </summary>
        /// <value>The command for initiating a synchronisation event.</value>
        [NotNull]
        public ICommand SyncCommand
        {
            [TorroraErrorHandling]
            get
            {
                return _syncCommand;
            }
            [TorroraErrorHandling]
            private set
            {
                _syncCommand = value;
                OnPropertyChanged("SyncCommand");
            }
        }

        [NotNull]
        public string FilterString
        {
            // Reads through the active pane's Content, so the value follows whichever pane is
            // active; with no active pane it returns an empty string.
            get { return ActiveContent != null ? ActiveContent.Content.FilterString : String.Empty; }
            [TorroraErrorHandling]
            set
            {
                // With no active pane the value is dropped and no PropertyChanged is raised.
                if (ActiveContent != null)
                {
                    ActiveContent.Content.FilterString = value;
                    OnPropertyChanged("FilterString");
                }
            }
        }

        /// <summary>
        /// Get the music items helper
        /// </summary>
        public MusicItemsHelperViewModel MusicItemsHelperViewModel { get; private set; }

        /// <summary>
        /// Displays currently selected content in the main content area.
        /// </summary>
        [CanBeNull]
        public MusicItemsViewModel ActiveContent
        {
            [TorroraErrorHandling]
            get
            {
                return _activeContent;
            }

            [TorroraErrorHandling]
            internal set
            {
                // The field is assigned first, so the filter reset on the next line clears the new
                // pane's filter, and each switched-to pane starts unfiltered; assigning null
                // leaves every pane's filter as it was.
                _activeContent = value;
                FilterString = String.Empty;
                OnPropertyChanged("ActiveContent");
            }
        }

        /// <summary>
        /// Gets the ContentViewModel for displaying the contents of playlists, albums and artists.
        /// </summary>
        [CanBeNull]
        public MusicItemsViewModel CollectionsContent
        {
            [TorroraErrorHandling]
            get
            {
                return _collectionsContent;
            }

            [TorroraErrorHandling]
            private set
            {
                _collectionsContent = value;
                OnPropertyChanged("CollectionsContent");
            }
        }

        /// <summary>
        /// Gets the ContentViewModel for displaying the info if the music is neither present in windows libary 
        /// nor synced to the device.
        /// </summary>
        [CanBeNull]
        public MusicItemsViewModel AllMusicContent
        {
            [TorroraErrorHandling]
            get
            {
                return _allMusicContent;
            }

            [TorroraErrorHandling]
            private set
            {
                _allMusicContent = value;
                OnPropertyChanged("AllMusicContent");
            }
        }

        /// <summary>
        /// Gets the ContentViewModel for displaying the info if the music is not present in windows libary or is not 
        /// synced to the device.
        /// </summary>
        [CanBeNull]
        public MusicItemsViewModel NoMusicContent
        {
            [TorroraErrorHandling]
            get
            {
                return _noMusicContent;
            }

            [TorroraErrorHandling]
            private set
            {
                _noMusicContent = value;
                OnPropertyChanged("NoMusicContent");
            }
        }

        /// <summary>
        /// Gets the ContentViewModel for displaying the contents of individual tracks.
        /// </summary>
        [CanBeNull]
        public MusicItemsViewModel TracksContent
        {
            [TorroraErrorHandling]
            get
            {
                return _tracksContent;
            }
            [TorroraErrorHandling]
            set
            {
                // Unlike the other pane setters, this one is public.
                _tracksContent = value;
                OnPropertyChanged("TracksContent");
            }
        }

        /// <summary>
        /// Accessor for the windows media player windows form control host
        /// </summary>
        public System.Windows.Forms.Integration.WindowsFormsHost WMPInstance
        {
            get { return _wmpInstance; }

            [TorroraErrorHandling]
            internal set
            {
                _wmpInstance = value;
                OnPropertyChanged("WMPInstance");
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Show the sync menu instead of the refresh button if there are sync source pending
        /// </summary>
        /// <returns>nothing if no sync sources pending</returns>
        public override IEnumerable GetStatusPaneContent()
        {
            // Items are produced lazily, so the mode is read when the caller enumerates. With the
            // mode Off the sequence is empty; otherwise one SyncViewModel holds two items: music
            // sync and sync all.
            if (_selectionMode != MusicSelectionMode.Off)
            {
                yield return new SyncViewModel(new List<SyncMenuItemViewModel>
                {
                    new SyncMenuItemViewModel(
                        SyncCommand,
                        Language.___SyncMusic,
                        SyncMenuItemImageType.Device),
                    new SyncMenuItemViewModel(
                        ApplicationCommands.SyncAllCommand,
                        Language.SyncAll,
                        SyncMenuItemImageType.None,
                        "Sync All")
                });
            }
        }


        /// <summary>
        /// Resets the filters.
        /// </summary>
        public void ResetFilters()
        {
            // Goes through FilterString, so it does nothing when there is no active pane.
            FilterString = String.Empty;
        }

        #region Private Methods

        [TorroraErrorHandling]
        private void CreateRefreshServiceCommand()
        {
            // wraps base.RefreshServiceCommand into a command group
            // that first disables the content and marks the refresh as clicked
            ICommand refreshServiceCommand = base.RefreshServiceCommand;

            // A CompositeCommand can execute only when every registered command can, and Execute
            // runs them in registration order, so the disabling step below runs before the
            // inherited refresh.
            var refreshCommands = new CompositeCommand();
            refreshCommands.RegisterCommand(new CommandBase(args =>
                                                                {
                                                                    // Disables content, which also disables SyncCommand,
                                                                    // and clears the refresh flag so the information
                                                                    // label state restarts; the helper then records that
                                                                    // refresh was clicked.
                                                                    IsContentEnabled = false;
                                                                    _informationRefreshFlag = false;
                                                                    this.MusicItemsHelperViewModel.SetRefreshClicked();								 
                                                                }));
            refreshCommands.RegisterCommand(refreshServiceCommand);

            // Replaces the inherited command, so bindings to RefreshServiceCommand get the
            // composite from here on.
            RefreshServiceCommand = refreshCommands;
        }

        #endregion

        #endregion 

        #region Protected Method

        [TorroraErrorHandling]
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // Both controllers are released before the view models they were created with are
                // torn down.
                _controller.Dispose();
                _mobileController.Dispose();

                MusicItemsHelperViewModel.Dispose();
                // Only the collections and tracks panes are disposed here; they were assigned in
                // the constructor.
                CollectionsContent.Dispose();
                TracksContent.Dispose();

                // MemoryModel is null-checked before disposal.
                if (MemoryModel != null)
                {
                    MemoryModel.Dispose();
                }

                // Cleared through the private setters, so each raises PropertyChanged with a null
                // value.
                CollectionsContent = null;
                TracksContent = null;
                // The field is cleared directly, so no PropertyChanged is raised for SyncCommand.
                _syncCommand = null;

                // Both the inherited field and the StatusBarContent property are cleared.
                _statusBarContent = null;
                this.StatusBarContent = null;
            }
        }

        #endregion

    }
}
