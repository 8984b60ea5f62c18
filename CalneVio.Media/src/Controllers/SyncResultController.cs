/*
 * Turns the result of a finished sync into detail entries on a TaskResultViewModel. It listens to
 * the SyncCompleted event of the ISyncResultProvider passed in. Through InvokeHandler it picks the
 * messages for the result's status from SyncResultHandler. A successful sync can add album-art and
 * untransferred-file details, and each terminated status handled adds one explanatory message.
 */
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers.Common;
using CalneVio.Media.ViewModel;
using Torrora.Media.CommandRunner;
using Torrora.Media.Sync;

namespace CalneVio.Media.Controllers
{
    internal class SyncResultController : ControllerBase
    {
        private ISyncResultProvider _syncResultProvider;

        private TaskResultViewModel _viewModel;

        public SyncResultController(TaskResultViewModel viewModel, ISyncResultProvider syncResultProvider)
            : base(viewModel)
        {
            _viewModel = viewModel;
            _syncResultProvider = syncResultProvider;

            SubscribeToEvents();
        }

        /// <summary>
        /// Statuses not listed in the switch add nothing. Details are only appended here, never
        /// cleared, so a second completion adds to the entries from the first.
        /// </summary>
        private void RefreshViewModelProperties(SyncResult e)
        {
            var handler = new SyncResultHandler();

            switch (e.Status)
            {
                case SyncResultStatus.Success:
                    {
                        SetInfoForSyncCompleteOk(e);

                        break;
                    }

                case SyncResultStatus.UnexpectedExceptionTerminated:
                    {
                        _viewModel.AddDetail(handler.GetUnexpectedExceptionMessage());

                        break;
                    }

                case SyncResultStatus.UnauthorizedAccessForFolderTerminated:
                    {
                        _viewModel.AddDetail(handler.GetUnauthorizedAccessExceptionMessage(e.SyncMediaSource));

                        break;
                    }

                case SyncResultStatus.UserCanceledTerminated:
                    {
                        _viewModel.AddDetail(handler.GetInterruptedMessage(e.SyncMediaSource));

                        break;
                    }

                case SyncResultStatus.StorageExceededTerminated:
                    {
                        _viewModel.AddDetail(handler.GetDiskFullMessage(Api, e.SyncMediaSource));

                        break;
                    }

                case SyncResultStatus.FilenameOverflowTerminated:
                    {
                        _viewModel.AddDetail(SyncResultHandler.GetOverflowMessage(e.SyncMediaSource));

                        break;
                    }
            }
        }

        /// <summary>
        /// A successful sync can still report problems. A failed album-art import adds a label
        /// pair. A nonzero Count adds a files-not-transferred detail whose view model links to the
        /// untransferred items. With Count 0 and no art failure, nothing is added.
        /// </summary>
        private void SetInfoForSyncCompleteOk(SyncResult e)
        {
            if (e.AlbumArtImportFailure)
            {
                _viewModel.AddDetail(Language.___AlbumProgressFailedLabel, Language.___AlbumProgressBusyLabel, null);
            }

            if (e.Count > 0)
            {
                var filesNotTransferredViewModel = new FilesNotTransferredViewModel(e);
                filesNotTransferredViewModel.AddLink(Language.___ViewUnsynchronizedMedia);

                _viewModel.AddDetail(Language.___FilesNotTransferredLabel, null, filesNotTransferredViewModel);
            }
        }

        private void SubscribeToEvents()
        {
            _syncResultProvider.SyncCompleted += OnSyncCompleted;
        }

        private void UnsubscribeFromEvents()
        {
            _syncResultProvider.SyncCompleted -= OnSyncCompleted;
        }

        private void OnSyncCompleted(object sender, SyncResult e)
        {
            InvokeHandler(() => RefreshViewModelProperties(e));
        }

        /// <summary>
        /// Unhooking stops the provider from calling into this controller after disposal.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                UnsubscribeFromEvents();
            }

            base.Dispose(isDisposing);
        }
    }
}
