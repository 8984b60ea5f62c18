/*
 * Imports album art from iTunes into the music service's cache and reports its progress on a
 * ProgressViewModel. ImportAlbumArtCommand starts a load through ActionWithProgressCommand and
 * then shows a desktop message box for the result, while EnlistTaskViewModel adds a task whose
 * operation loads and fails unless the result is Completed. Both paths read the result stored by
 * OnAlbumArtImportCompleted, which also clears the in-progress flag; progress events update the
 * counts and description. Handlers are attached in the constructor and removed on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Torrora.Media.Sync;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Tasks;
using Torrora.Media.Source;
using Torrora.Media.Source.iTunes;
using CalneVio.Services.Tasks.Exceptions;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Configuration;
using CalneVio.Services.Configuration;
using CalneVio.Common.Configuration;
using Torrora.Common.Utilities;

namespace CalneVio.Media.Controllers.Music
{
    internal sealed class AlbumArtImportController : ProgressController
    {
        private readonly MusicService _musicService;
        /// <summary>
        /// Set only by OnAlbumArtImportCompleted and reset to null before each run, so null means
        /// no completion has been recorded for the current run.
        /// </summary>
        private CacheWorkerEventArgs _importAlbumArtResult;
        private bool _isImportInProgress;
        /// <summary>
        /// Guards setting the in-progress flag in ImportAlbumArt and clearing it in
        /// OnAlbumArtImportCompleted.
        /// </summary>
        private object _importLock;

        public AlbumArtImportController(ProgressViewModel viewModel)
            : base(viewModel)
        {
            _importLock = new object();

            _musicService = Api.GetService<MusicService>();
            
            CreateCommands();
            SubscribeToEvents();
        }

        public ICommand ImportAlbumArtCommand { get; private set; }

        public void EnlistTaskViewModel(IList<TaskViewModel> tasks)
        {
            // Same gate as the command's CanExecute; the task path does not set the in-progress
            // flag itself.
            if (CanImportAlbumArt())
            {
                ViewModel.Description = Language.___LaunchingiTunesForAlbumArt;

                // Cleared so the operation cannot read a previous run's result.
                _importAlbumArtResult = null;

                Operation albumArtOperation = null;

                var importAlbumArtTask = new Task(Language.___AcquireAlbumArtForMobile, LogManager.Logger);

                // The check after the load reads the result that OnAlbumArtImportCompleted stores,
                // so that event must have fired before AlbumArtCacheBeginLoading returns; any
                // status other than Completed fails the task.
                importAlbumArtTask.AddOperation(albumArtOperation ?? (albumArtOperation = new Operation(() =>
                    {
                        _musicService.AlbumArtCacheBeginLoading();
                        if (_importAlbumArtResult.Result != CacheStatus.Completed)
                        {
                            throw new TaskFailedException("Album art failed to import", null);
                        }
                    })));

                tasks.Add(new TaskViewModel(importAlbumArtTask, ViewModel));
            }
        }

        internal override void Cancel()
        {
            _musicService.AlbumArtCacheCancelLoading();
        }

        private void HandleAlbumArtImportProgress(object sender, CacheProgressUpdateArgs e)
        {
            InvokeHandler(() =>
                              {
                                  // The bar tracks processed files against the total, and the
                                  // description adds how many files have art.
                                  ViewModel.ProgressValue = e.CurrentFileCount;
                                  ViewModel.ProgressMaxValue = e.TotalFileCount;
                                  ViewModel.Description = String.Format(Language.___AlbumStatusMessage,
                                                                        e.CurrentFileCount, e.TotalFileCount,
                                                                        e.TotalFilesWithAlbumArt);
                              });
        }

        private void CreateCommands()
        {
            ImportAlbumArtCommand = new CommandBase(
                arg => ImportAlbumArt(),
                arg => CanImportAlbumArt());
        }

        private bool CanImportAlbumArt()
        {
            // Requires iTunes album art support and no import already started through
            // ImportAlbumArt.
            return (_musicService.IsiTunesAlbumArtSupported()) && (!_isImportInProgress);
        }

        private void ImportAlbumArt()
        {
            // Checking and setting the flag under the lock means that of two concurrent calls only
            // one starts a load and the other returns.
            lock (_importLock)
            {
                if (_isImportInProgress)
                {
                    return;
                }
                _isImportInProgress = true;
            }

            ViewModel.Description = Language.___LaunchingiTunesForAlbumArt;
            ViewModel.CancelEnabled = true;

            _importAlbumArtResult = null;

            var action = new ActionWithProgressCommand(() => { _musicService.AlbumArtCacheBeginLoading(); },
                                                        ViewModel, Language.___AlbumStatusTitle, Language.___AlbumStatusTitle);

            // The result is handled straight after Execute, so a message appears only if the
            // completion event has already stored a result.
            action.Execute(null);

            HandleAlbumArtImportResult();
        }

        private void HandleAlbumArtImportResult()
        {
            // With no recorded completion, no message box is shown.
            if (_importAlbumArtResult == null)
            {
                return;
            }

            using (var desktopMessageBoxViewModel = new DesktopMessageBoxViewModel())
            {
                // Completed stores the current time in ticks as a machine-level setting and
                // reports success, Busy and Error report failure with their own explanations, and
                // Unknown returns with no message; the view model is disposed by the using block
                // either way.
                switch (_importAlbumArtResult.Result)
                {
                    case CacheStatus.Completed:
                        SimpleConfiguration.CommitSetting(
                            MediaSyncApplication.Resolver,
                            MediaConfiguration.MediaSection,
                            ConfigurationLevel.Machine,
                            MediaConfiguration.LastCompleteiTunesAlbumArtImport,
                            DateTime.Now.Ticks);

                        desktopMessageBoxViewModel.MessageText = Language.___AlbumProgressCompleteLabel;
                        desktopMessageBoxViewModel.ExplanationText = Language.___AlbumArtSuccessfulDescription;
                        break;
                    case CacheStatus.Busy:
                        desktopMessageBoxViewModel.MessageText = Language.___AlbumProgressFailedLabel;
                        desktopMessageBoxViewModel.ExplanationText = Language.___AlbumProgressBusyLabel;
                        break;
                    case CacheStatus.Unknown:
                        return;
                    case CacheStatus.Error:
                        desktopMessageBoxViewModel.MessageText = Language.___AlbumProgressFailedLabel;
                        desktopMessageBoxViewModel.ExplanationText = Language.___AlbumArtImportUnknownError;
                        break;
                }
                
                Notifier.RaiseDesktopMessageBox(desktopMessageBoxViewModel);
            }
        }

        private void OnAlbumArtImportCompleted(object sender, CacheWorkerEventArgs e)
        {
            lock (_importLock)
            {
                // Clearing the flag re-enables the command through CanImportAlbumArt.
                _isImportInProgress = false;
            }

            _importAlbumArtResult = e;
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                UnsubscribeFromEvents();
            }

            base.Dispose(isDisposing);
        }

        private void SubscribeToEvents()
        {
            // The progress event is reached through the ITunesDataSource type rather than an
            // instance, so the handler remains attached until UnsubscribeFromEvents removes it.
            ITunesDataSource.CacheProgressUpdate += HandleAlbumArtImportProgress;
            _musicService.AlbumArtImportCompleted += OnAlbumArtImportCompleted;
        }

        private void UnsubscribeFromEvents()
        {
            ITunesDataSource.CacheProgressUpdate -= HandleAlbumArtImportProgress;
            _musicService.AlbumArtImportCompleted -= OnAlbumArtImportCompleted;
        }
    }
}
