/*
 * Static helpers that let a worker thread ask the user a Yes/No warning question. Each one runs
 * the message box synchronously on the supplied UI dispatcher and returns the answer to the
 * calling thread. When no parent window is given, they fall back to the application's main window.
 */
using CalneVio.Services.Device.BackupRestore;
using System;
using System.Windows;
using System.Windows.Threading;

namespace CalneVio.BackupRestore.ViewModel
{
    class BackupRestoreMediaCardEventHandler
    {
        /// <summary>
        /// Returns true when the user agrees to overwrite currentFile, whose file name is shown in
        /// the message; dontShowAgain reports the state of the keep-setting check box.
        /// </summary>
        public static bool PromptHandleFileOverwrite(Dispatcher uiDispatcher, Window parent, IMediaCardFileInformation currentFile,
            IMediaCardFileInformation newFile, out bool dontShowAgain)
        {
            bool overwrite = false;
            // Out parameters cannot be captured inside a lambda, so the check box result goes
            // through this local and is copied out after Invoke returns.
            bool tempDontShowAgain = false;

            uiDispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                MessageViewModel message = new MessageViewModel();
                message.SetTitle(Desktop.BackupRestore.Resources.Language.BackupRestoreMessageTitle);
                message.SetButtonText(Desktop.BackupRestore.Resources.Language.BackupRestoreYes,
                                      Desktop.BackupRestore.Resources.Language.BackupRestoreNo);
                message.OptionText = Desktop.BackupRestore.Resources.Language.RestoreOverwriteKeepSetting;
                message.CheckBox = true;

                string fileDescription = string.Format(Desktop.BackupRestore.Resources.Language.RestoreOverwriteDesContent, currentFile.Filename);
                overwrite = message.ShowView(parent ?? Application.Current.MainWindow,
                            Desktop.BackupRestore.Resources.Language.RestoreOverwriteDesHeader,
                            fileDescription,
                            MessageType.WARNING
                            );
                tempDontShowAgain = message.NotShowAgain;
            }));

            dontShowAgain = tempDontShowAgain;

            return overwrite;
        }

        /// <summary>
        /// Asks whether to switch to an external media card after a no-space condition; returns
        /// true only when the user answers Yes.
        /// </summary>
        public static bool RequestSwitchToExternalMediaCard(Dispatcher uiDispatcher, Window parent)
        {
            bool ok = false;

            uiDispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                MessageViewModel message = new MessageViewModel();
                message.SetTitle(Desktop.BackupRestore.Resources.Language.BackupRestoreMessageTitle);
                message.SetButtonText(Desktop.BackupRestore.Resources.Language.BackupRestoreYes,
                                      Desktop.BackupRestore.Resources.Language.BackupRestoreNo);

                ok = message.ShowView(parent ?? Application.Current.MainWindow,
                                    Desktop.BackupRestore.Resources.Language.RestoreNoSpaceDesHeader,
                                    Desktop.BackupRestore.Resources.Language.RestoreNoSpaceDesContent,
                                    MessageType.WARNING
                                );
            }));

            return ok;
        }
    }
}
