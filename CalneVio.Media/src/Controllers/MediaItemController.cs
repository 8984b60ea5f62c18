/*
 * Handles one media item row. It turns the row's check state into select or deselect calls on the
 * file sync service, and deletes the item once the user confirms. File-in-use, access-denied and
 * other I/O failures during deletion become an error dialog, while exceptions of any other type
 * leave the method.
 */
using System;
using System.IO;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Controllers;
using CalneVio.Common.Dialogs;
using CalneVio.Common.ViewModel;
using CalneVio.Media.ViewModel;
using Torrora.Media;
using Torrora.Media.Sync;
using System.Windows;
using Microsoft.Practices.Composite;
using Microsoft.Practices.Unity;

namespace CalneVio.Media.Controllers
{
    public class MediaItemController : ControllerBase
    {
        private readonly IFsdsService _service;
        private readonly MediaItemViewModel _viewModel;

        public MediaItemController(MediaItemViewModel viewModel, IFsdsService service) : base(viewModel)
        {
            this._viewModel = viewModel;
            this._service = service;

            // Only the service is validated; the view model is stored without a check.
            Validate.ParamNotNull(this._service, "Service");
        }

        /// <summary>
        /// Handles a media item 'Select' and 'Deselect'
        /// </summary>
        /// <param name="selectedItem">MediaItemViewModel object</param>
        internal void OnMediaSelectionChanged(MediaItemViewModel selectedItem)
        {
            // The argument supplies only the Checked state; the item sent to the service is always
            // the one this controller was created for.
            Validate.ParamNotNull(selectedItem, "MediaItemViewModel");

            if (selectedItem.Checked)
            {
                this._service.SelectItem(this._viewModel.MediaItem, true);
            }
            else
            {
                this._service.DeselectItem(this._viewModel.MediaItem, true);
            }
        }

        /// <summary>
        /// Deletes a media (file item) from both, the view and from the blackbird device, so it 
        /// cannot be synced afterwards anymore.
        /// </summary>
        /// <param name="mediaItemViewModel"></param>
        internal void DeleteMediaItem(MediaItemViewModel mediaItemViewModel)
        {
            string message = string.Format(CalneVio.Common.Resources.Language.ConfirmItemDeleteFormat1,
                                           mediaItemViewModel.MediaItem.FilePath.FileName);
            // The notifier is resolved from the container on each call and is not kept in a field.
            var notifier = MediaSyncApplication.Application.UnityContainer.Resolve<DialogMessageNotifier>();
            var dialogModel = new DesktopMessageBoxViewModel(MessageBoxButton.YesNo)
                                  {
                                      MessageText = CalneVio.Common.Resources.Language.ConfirmDelete,
                                      ExplanationText = message,
                                      Image = "/CalneVio.Common;Component/Resources/warning.png"
                                  };
            var result = notifier.RaiseDesktopMessageBox(dialogModel);

            // Any result other than Yes leaves the item untouched.
            if (result == MessageBoxResult.Yes)
            {
                // An empty string means no failure; each catch below fills it with the exception
                // text plus an explanation for that cause.
                string fileSystemExceptionMessage = "";

                // Catches are tried in order, so a FileInUseException gets the file-in-use
                // explanation even if it also derives from IOException.
                try
                {
                    // After a successful delete this method changes no view model itself.
                    this._service.DeleteMediaItem(mediaItemViewModel.MediaItem);
                }
                catch (FileInUseException exception)
                {
                    fileSystemExceptionMessage =
                        string.Format(CalneVio.Common.Resources.Language.___DeletionFailedMessageFormat2, exception.Message, CalneVio.Common.Resources.Language.___FileInUseMessage);
                }
                catch (UnauthorizedAccessException exception)
                {
                    fileSystemExceptionMessage =
                        string.Format(CalneVio.Common.Resources.Language.___DeletionFailedMessageFormat2, exception.Message, CalneVio.Common.Resources.Language.___AccessDeniedMessage);
                }
                catch (IOException exception)
                {
                    // Any other IOException gets the unspecified-error explanation; exceptions of
                    // other types are not caught here.
                    fileSystemExceptionMessage =
                        string.Format(CalneVio.Common.Resources.Language.___DeletionFailedMessageFormat2, exception.Message, CalneVio.Common.Resources.Language.___UnspecifiedError);
                }

                if (!string.IsNullOrEmpty(fileSystemExceptionMessage))
                {
                    dialogModel = new DesktopMessageBoxViewModel(MessageBoxButton.OK)
                                  {
                                      MessageText = CalneVio.Common.Resources.Language.___DeletionFailedTitle,
                                      ExplanationText = fileSystemExceptionMessage,
                                      Image = "/CalneVio.Common;Component/Resources/error.png"
                                  };
                    dialogModel.SetDialogStyle(DialogStyle.Error);
                    // The error dialog is raised without waiting and with no callback, so the
                    // method returns right away.
                    notifier.RaiseDesktopMessageBoxAsync(dialogModel, null);
                }
            }
        }
    }
}
