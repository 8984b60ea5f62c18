/*
 * Turns a finished sync or import result into a user-facing warning dialog, and builds the
 * localized texts for error, interruption, full destination and oversized selection cases.
 * TryProcess switches on the result status, picks an import or a sync headline from the media
 * source, fills the explanation from one of the Get…Message helpers, and raises the dialog through
 * the notifier. It reports whether the status was one it recognises, so callers can deal with any
 * other status themselves. The static overflow helpers only build text for a selection that is too
 * large and show nothing.
 */
using System.Windows;
using CalneVio.Media.Controllers.Music;
using Torrora.Media.CommandRunner;
using Torrora.Media.Sync;
using CalneVio.Common.ViewModel;
using Torrora.Media;

namespace CalneVio.Media.Controllers.Common
{
    
    internal sealed class SyncResultHandler
    {
        

        /// <summary>
        /// Returns true for Unexpected, IOAccessIssue, UserInterrupted, DestinationFull and
        /// Cancelled, and Cancelled shows no dialog. Any other status returns false without a
        /// dialog. api is read only in the DestinationFull case.
        /// </summary>
        internal bool TryProcess(SyncResult e, Desktop.Common.Dialogs.DialogMessageNotifier notifier, IBBMusicSyncAPI api)
        {
            bool handled = true;

            switch (e.Status)
            {
                case SyncResultStatus.Unexpected:
                    {
                        var dialogModel = new DesktopMessageBoxViewModel(MessageBoxButton.OK);
                        // Only PicturesImport and VideosImport count as imports and get the import
                        // headline. Every other source gets the synchronization headline.
                        if (e.SyncMediaSource == MediaSource.PicturesImport ||
                            e.SyncMediaSource == MediaSource.VideosImport)
                        {
                            dialogModel.MessageText = Desktop.Common.Resources.Language.ImportErrorsLabel;
                        }
                        else
                        {
                            dialogModel.MessageText = Desktop.Common.Resources.Language.SynchronizationErrorsLabel;
                        }

                        dialogModel.ExplanationText = GetUnexpectedExceptionMessage();
                        dialogModel.Image = "/CalneVio.Common;Component/Resources/error.png";
                        dialogModel.SetDialogStyle(DialogStyle.Warning);
                        notifier.RaiseDesktopMessageBoxAsync(dialogModel);

                        break;
                    }
                case SyncResultStatus.IOAccessIssue:
                    {
                        var dialogModel = new DesktopMessageBoxViewModel(MessageBoxButton.OK);
                        // This case always uses the synchronization headline, even for import
                        // sources. Only the explanation tells apart an access problem on the PC
                        // from one on the device.
                        dialogModel.MessageText = Desktop.Common.Resources.Language.SynchronizationErrorsLabel;
                        dialogModel.ExplanationText = GetUnauthorizedAccessExceptionMessage(e.SyncMediaSource);
                        dialogModel.Image = "/CalneVio.Common;Component/Resources/error.png";
                        dialogModel.SetDialogStyle(DialogStyle.Warning);

                        notifier.RaiseDesktopMessageBoxAsync(dialogModel);

                        break;
                    }
                case SyncResultStatus.UserInterrupted:
                    {
                        var dialogModel = new DesktopMessageBoxViewModel(MessageBoxButton.OK);
                        if (e.SyncMediaSource == MediaSource.PicturesImport ||
                            e.SyncMediaSource == MediaSource.VideosImport)
                        {
                            dialogModel.MessageText = Desktop.Common.Resources.Language.ImportErrorsLabel;
                        }
                        else
                        {
                            dialogModel.MessageText = Desktop.Common.Resources.Language.SynchronizationErrorsLabel;
                        }

                        dialogModel.ExplanationText = GetInterruptedMessage(e.SyncMediaSource);
                        dialogModel.Image = "/CalneVio.Common;Component/Resources/error.png";
                        dialogModel.SetDialogStyle(DialogStyle.Warning);
                        notifier.RaiseDesktopMessageBoxAsync(dialogModel);
                        break;
                    }

                case SyncResultStatus.DestinationFull:
                    {
                        // The explanation is chosen from the source and, for device syncs, from
                        // whether the current drive is internal.
                        string warningMessage = GetDiskFullMessage(api, e.SyncMediaSource);

                        var dialogModel = new DesktopMessageBoxViewModel(MessageBoxButton.OK);
                        if (e.SyncMediaSource == MediaSource.PicturesImport ||
                            e.SyncMediaSource == MediaSource.VideosImport)
                        {
                            dialogModel.MessageText = Desktop.Common.Resources.Language.___ImportWarningsLabel;
                        }
                        else
                        {
                            dialogModel.MessageText = Desktop.Common.Resources.Language.SynchronizationWarningsLabel;
                        }

                        dialogModel.ExplanationText = warningMessage;
                        // This is the only case that uses the warning icon. The other dialogs use
                        // the error icon.
                        dialogModel.Image = "/CalneVio.Common;Component/Resources/warning.png";
                        dialogModel.SetDialogStyle(DialogStyle.Warning);
                        notifier.RaiseDesktopMessageBoxAsync(dialogModel);
                        break;
                    }

                // Cancelled counts as handled, so callers do not treat a user cancel as an
                // unrecognised status.
                case SyncResultStatus.Cancelled: // do nothing
                    break;
                default:
                    handled = false;
                    break;
            }

            return handled;
        }

        internal string GetUnexpectedExceptionMessage()
        {            
            return Desktop.Common.Resources.Language.___DeviceIOWarning;
        }

        /// <summary>
        /// Imports write to the PC, so both import sources get the PC access message. Music,
        /// Pictures, Videos and any other source get the device message.
        /// </summary>
        internal string GetUnauthorizedAccessExceptionMessage(MediaSource source)
        {
            switch (source)
            {
                case MediaSource.PicturesImport:
                    return Desktop.Common.Resources.Language.___TransferAccessViolationOnPC;

                case MediaSource.VideosImport:
                    return Desktop.Common.Resources.Language.___TransferAccessViolationOnPC;

                default:
                    return Desktop.Common.Resources.Language.___TransferAccessViolationOnDevice;
            }
        }

        internal string GetInterruptedMessage(MediaSource source)
        {
            if (source == MediaSource.PicturesImport || source == MediaSource.VideosImport)
            {
                return Desktop.Common.Resources.Language.___ImportInteruptedLabel;
            }
            else
            {
                return Desktop.Common.Resources.Language.___TransferInteruptedLabel;
            }
        }


        /// <summary>
        /// For Music, Pictures and Videos it reads api.SelectedDevice.CurrentDrive.Internal to
        /// choose between device-memory and media-card text. For example, Pictures on a
        /// non-internal drive gives ___NoSpaceMediaLabelPictures. Imports and other sources do not
        /// touch api.
        /// </summary>
        internal string GetDiskFullMessage(IBBMusicSyncAPI api, MediaSource source)
        {
            switch (source)
            {
                case MediaSource.Music:
                    {
                        if (api.SelectedDevice.CurrentDrive.Internal)
                            return Desktop.Common.Resources.Language.___NoSpaceDeviceLabelMusic;
                        else
                            return Desktop.Common.Resources.Language.___NoSpaceMediaLabelMusic;
                    }
                case MediaSource.Pictures:
                    {
                        if (api.SelectedDevice.CurrentDrive.Internal)
                            return Desktop.Common.Resources.Language.___NoSpaceDeviceLabelPictures;
                        else
                            return Desktop.Common.Resources.Language.___NoSpaceMediaLabelPictures;
                    }
                case MediaSource.Videos:
                    {
                        if (api.SelectedDevice.CurrentDrive.Internal)
                            return Desktop.Common.Resources.Language.___NoSpaceDeviceLabelVideos;
                        else
                            return Desktop.Common.Resources.Language.___NoSpaceMediaLabelVideos;
                    }
                case MediaSource.PicturesImport:
                    {
                        return Desktop.Common.Resources.Language.___NoSpaceLabelPictureImport;
                    }
                case MediaSource.VideosImport:
                    {
                        return Desktop.Common.Resources.Language.___NoSpaceLabelVideoImport;
                    }
                default:
                    {
                        return Desktop.Common.Resources.Language.___NoSpaceLabelGeneric;
                    }
            }
        }

        /// <summary>
        /// Passes MusicSelectionMode.None. For music, None matches neither special mode, so the
        /// result is the generic ___TooLargeLabelMedia text.
        /// </summary>
        internal static string GetOverflowMessage(MediaSource source)
        {
            return GetOverflowMessage(source, MusicSelectionMode.None);
        }

        internal static string GetOverflowMessage(MediaSource source, MusicSelectionMode selectionMode)
        {
            string warningMessage;
            // The source is mapped through MediaSources.Base before the switch, so only the base
            // value selects the message. The original source is still passed on for music.
            switch (MediaSources.Base(source))
            {
                case MediaSource.Music:
                    warningMessage = GetOverflowMessageForMusic(source, selectionMode);
                    break;

                case MediaSource.Pictures:
                    // Pictures, videos and both import kinds get their label followed by two line
                    // breaks, so the text ends with a blank line. The default case has no trailing
                    // breaks.
                    warningMessage = string.Format(
                        "{0}\r\n\r\n",
                        Desktop.Common.Resources.Language.___TooLargeLabelPictures);
                    break;

                case MediaSource.Videos:
                    warningMessage = string.Format(
                        "{0}\r\n\r\n",
                        Desktop.Common.Resources.Language.___TooLargeLabelVideos);
                    break;

                case MediaSource.PicturesImport:
                    warningMessage = string.Format(
                        "{0}\r\n\r\n",
                        Desktop.Common.Resources.Language.___TooLargeLabelPicturesForImport);
                    break;

                case MediaSource.VideosImport:
                    warningMessage = string.Format(
                        "{0}\r\n\r\n",
                        Desktop.Common.Resources.Language.___TooLargeLabelVideosForImport);
                    break;

                default:
                    warningMessage = Desktop.Common.Resources.Language.___TooLargeLabelMedia;
                    break;
            }

            return warningMessage;
        }

        private static string GetOverflowMessageForMusic(MediaSource source, MusicSelectionMode selectionMode)
        {
            string warningMessage;
            // SmartPlaylists yields the label, a blank line, then the OK and Cancel explanations
            // on separate lines. RandomSongs omits the Cancel line, and any other mode falls back
            // to the generic media text.
            switch (selectionMode)
            {
                case MusicSelectionMode.SmartPlaylists:
                    warningMessage = string.Format(
                        "{0}\r\n\r\n{1}\r\n{2}",
                        Desktop.Common.Resources.Language.___TooLargeLabelMusic,
                        Desktop.Common.Resources.Language.___TooLargeOKLabelMusic,
                        Desktop.Common.Resources.Language.___TooLargeCancelLabelMusic);
                    break;

                case MusicSelectionMode.RandomSongs:
                    warningMessage = string.Format(
                        "{0}\r\n\r\n{1}",
                        Desktop.Common.Resources.Language.___TooLargeLabelMusic,
                        Desktop.Common.Resources.Language.___TooLargeOKLabelMusic);
                    break;

                default:
                    warningMessage = Desktop.Common.Resources.Language.___TooLargeLabelMedia;
                    break;
            }

            return warningMessage;
        }
    }
}
