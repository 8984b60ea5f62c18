/*
 * Singleton handler that relays software-loader callbacks to whichever wizard page is in use,
 * either a backup or a restore page. Whoever drives the wizard must assign WizardViewModel, and
 * DialogDispatcher before any prompt, because each callback reads them as they are. Errors,
 * cancel-state changes and progress are forwarded to that page. Message boxes and overwrite
 * prompts are shown synchronously on the dialog dispatcher, so the calling thread waits until the
 * user answers. A remembered overwrite answer is shared by every prompt until the page is
 * replaced.
 */
namespace CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard
{
    using Torrora.Common.Filesystem;
    using CalneVio.BackupRestore.Resources;
    using CalneVio.Common;
    using CalneVio.Common.Dialogs;
    using CalneVio.Common.Extensions;
    using CalneVio.Common.ViewModel;
    using CalneVio.Common.ViewModel.Helpers;
    using CalneVio.Services.Common;
    using CalneVio.Services.Device.BackupRestore;
    using CalneVio.Services.Device.SoftwareLoading;
    using System;
    using System.Windows;
    using System.Windows.Threading;

    public sealed class LoaderClientEventHandler : ILoaderClientEventHandler
    {
        /// <summary>
        /// Marked volatile so that a thread reading it outside the lock sees a fully built instance
        /// and not a half-initialized one.
        /// </summary>
        private static volatile LoaderClientEventHandler instance;
        private static object syncRoot = new Object();
        /// <summary>
        /// Static, so every reference to the handler sees the same page, in the same way the
        /// singleton is shared.
        /// </summary>
        static object _wizardViewModel;
        private Dispatcher _dialogDispatcher;       
        /// <summary>
        /// A remembered overwrite answer is cleared whenever a new wizard page is assigned, so it
        /// does not carry over to later operations.
        /// </summary>
        bool? _overwriteFile = null;
        
        private LoaderClientEventHandler()
        {
        }

        public static LoaderClientEventHandler Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both passed the outer test from
                // creating two instances.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new LoaderClientEventHandler();
                    }
                }

                return instance;
            }
        }
        public object WizardViewModel
        {
            get { return _wizardViewModel; }
            set
            {
                _wizardViewModel = value;
                _overwriteFile = null;
            }
        }
        
        public Dispatcher DialogDispatcher
        {
            set
            {
                _dialogDispatcher = value;
            }
        }
        
        public void OnOperationBegin(string operationDescription)
        {
        }

        public void OnOperationEnd(string operationDescription)
        {
        }

        public void OnOperationError(string errorDescription)
        {
            LogService.Logger.Error("Wizard BackupRestore Begin Error: " + errorDescription);

            // Matching is on the exact runtime type, so a page of any other type, or a subclass of
            // these two, gets no error report beyond the log lines.
            if (WizardViewModel.GetType() == typeof(BackupDeviceViewModel))
            {
                ((BackupDeviceViewModel)WizardViewModel).BackupError(null, errorDescription, false);
            }
            else if (WizardViewModel.GetType() == typeof(RestoreDeviceViewModel))
            {
                ((RestoreDeviceViewModel)WizardViewModel).RestoreError(errorDescription);

            }

            LogService.Logger.Error("Wizard BackupRestore END Error");
        }

        /// <summary>
        /// Enables or disables the page's cancel control so it follows what the loader says can be
        /// cancelled at this moment.
        /// </summary>
        public void OnCancelStateChange(bool cancellable)
        {
            if (WizardViewModel.GetType() == typeof(BackupDeviceViewModel))
            {
                ((BackupDeviceViewModel)WizardViewModel).EnableCancel(cancellable);
            }
            else if (WizardViewModel.GetType() == typeof(RestoreDeviceViewModel))
            {
                ((RestoreDeviceViewModel)WizardViewModel).EnableCancel(cancellable);
            }

        }

        public void OnTaskUpdate(ITaskUpdateSummary taskSummary)
        {             
        }

        public void OnProgressUpdate(IProgressUpdateSummary progressDetails)
        {
            if (WizardViewModel.GetType() == typeof(BackupDeviceViewModel))
            {
                ((BackupDeviceViewModel)WizardViewModel).UpdateLoadingProgress(progressDetails);
            }
            else if (WizardViewModel.GetType() == typeof(RestoreDeviceViewModel))
            {
                ((RestoreDeviceViewModel)WizardViewModel).UpdateLoadingProgress(progressDetails);
            }
        }

        public uint OnDisplayMessageBox(string title, string message, uint type)
        {            
            {
                LogService.Logger.Info("Wizard BackupRestore BEGIN Message: " + message);
                
                DialogMessageNotifier dialogNotifier = DesktopApplication.Resolver.Resolve<DialogMessageNotifier>();
                // Stays 0 when the page is neither backup nor restore, and in that case 0 is what
                // the loader receives.
                uint dialogResult = 0;

                if (WizardViewModel.GetType() == typeof(BackupDeviceViewModel))
                {
                    // The type argument holds the native button and icon flags, which the dialog
                    // view model decodes; the integer behind the button the user clicks becomes
                    // the value returned.
                    _dialogDispatcher.Invoke(() => dialogResult = (uint)dialogNotifier.RaiseDesktopDialog(
                        new SwitchWizardMessageBoxViewModel(CalneVio.BackupRestore.Resources.Language.BackupDevicePageTitle, message, type)));
                }
                else if (WizardViewModel.GetType() == typeof(RestoreDeviceViewModel))
                {
                    _dialogDispatcher.Invoke(() => dialogResult = (uint)dialogNotifier.RaiseDesktopDialog(
                            new SwitchWizardMessageBoxViewModel(CalneVio.BackupRestore.Resources.Language.BackupDevicePageTitle, message, type)));
                }


                LogService.Logger.Info("Wizard BackupRestore END Message");
                return dialogResult;
            }
        }

        public LoaderClientEventPromptResult OnFileOverwritePrompt(IMediaCardFileInformation currentFile, IMediaCardFileInformation newFile)
        {
            if (_overwriteFile != null)
            {
                // A remembered answer short-circuits the prompt, so every later conflict gets the
                // same Yes or No without showing a dialog.
                return _overwriteFile == true ? LoaderClientEventPromptResult.Yes : LoaderClientEventPromptResult.No;
            }

            bool canRememberChoice = false;
            // No owner window is given; the prompt is marshalled through the dialog dispatcher
            // that was assigned earlier.
            bool overwrite = BackupRestoreMediaCardEventHandler.PromptHandleFileOverwrite(_dialogDispatcher, null, currentFile, newFile, out canRememberChoice);
            // The answer is stored only when the user asks for it to be remembered; otherwise the
            // next conflict prompts again.
            if (canRememberChoice)
            {
                _overwriteFile = overwrite;
            }

            return overwrite ? LoaderClientEventPromptResult.Yes : LoaderClientEventPromptResult.No;
        }
    }
}
