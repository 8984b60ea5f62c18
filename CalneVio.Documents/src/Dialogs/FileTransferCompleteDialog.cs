/*
 * Shows a completion message box after a file transfer and stores a "don't show again" choice in
 * configuration. The setting is addressed by the section, level and name given to the constructor.
 * It is read through SimpleConfiguration.GetSetting and written through CommitSetting.
 * NotifyFileTransferComplete builds a fresh view model on each call and keeps it in a field, which
 * Dismiss later closes and disposes.
 */
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.Configuration;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Documents.ViewModel;
using CalneVio.Services.Configuration;
using Torrora.Media.CommandRunner;

namespace CalneVio.Documents.Dialogs
{
    public class FileTransferCompleteDialog
    {
        private readonly IUnityContainer _container;
        private readonly string _settingName;
        private readonly string _settingSection;
        private readonly ConfigurationLevel _settingLevel;
        /// <summary>
        /// Holds the view model of the most recent notification so Dismiss can close it; it is null
        /// until NotifyFileTransferComplete has run.
        /// </summary>
        private DesktopMessageBoxViewModel _dialogViewModel;

        public FileTransferCompleteDialog(IUnityContainer container, string settingName, string settingSection, ConfigurationLevel settingLevel)
        {
            _container = container;
            _settingName = settingName;
            _settingSection = settingSection;
            _settingLevel = settingLevel;
        }

        public bool DontShowFileTransferCompleteDialog()
        {
            // false is passed as the default value, so unless a stored value says otherwise the
            // dialog is shown.
            var setting = SimpleConfiguration.GetSetting(
               _container, _settingSection, _settingLevel, _settingName, false);
            return setting;
        }

        public void SetDontShowFileTransferCompleteDialog(bool value)
        {
            SimpleConfiguration.CommitSetting(
                  _container, _settingSection, _settingLevel, _settingName, value);
        }

        public void NotifyFileTransferComplete(string explanationText, DialogMessageNotifier dialogMessageNotifier,
                                               SyncResult e, bool isDialogLinkNeeded)
        {
            _dialogViewModel = new DesktopMessageBoxViewModel();
            _dialogViewModel.MessageText      = Language.ProgressCompleteLabel;
            _dialogViewModel.ExplanationText  = explanationText;
            _dialogViewModel.Image            = "/CalneVio.Common;Component/Resources/Checkmark_Frame_32x32.png";

            // When a link to the untransferred items is needed, the box is raised regardless of
            // the don't-show setting and offers no checkbox.
            if (isDialogLinkNeeded)
            {
                FilesNotTransferredViewModel filesNotTransferredViewModel = new FilesNotTransferredViewModel(e);
                filesNotTransferredViewModel.AddLink(Language.ViewUnsynchronizedFileItems);
                _dialogViewModel.ExplanationContent = filesNotTransferredViewModel;
                dialogMessageNotifier.RaiseDesktopMessageBox(_dialogViewModel);
            }
            else
            {
                if (!DontShowFileTransferCompleteDialog())
                {
                    _dialogViewModel.CheckField = Language.DoNotShowMessageAgain;
                    dialogMessageNotifier.RaiseDesktopMessageBox(_dialogViewModel);
                }
                // Checked after the box has been raised, so a ticked checkbox is committed as true
                // and later calls without a link skip the box at the check above.
                if (_dialogViewModel.CheckFieldState)
                {
                    SetDontShowFileTransferCompleteDialog(true);
                }                    
            }
        }

        public void Dismiss()
        {
            if (_dialogViewModel != null)
            {
                Eventer.Raise(this, _dialogViewModel.CloseNow);
                //NOTE: IDisposable call was added because these objects don't otherwise get cleaned up.
                //      normally the buildup of unused memory would cause garbage collection which would do the cleanup for us.
                //      However, in the newer builds the use of nulls indicates that they are no longer being cleaned up.
                _dialogViewModel.Dispose();
            }           
        }
    }
}
