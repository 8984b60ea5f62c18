/*
 * Exposes a configure command that opens the sync log settings dialog for a sync engine. The
 * handler builds the log settings view model while a wait spinner is shown. It then shows the
 * dialog modally, but only if that view model was built and reports itself valid.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.Organizer.Resources;
using CalneVio.DataSync.Organizer.View;
using CalneVio.DataSync.PiSynchFacade;
using Microsoft.Practices.Composite.Presentation.Regions;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class EnableSyncLogSettingViewModel : ViewModelBase
    {
        private SynchEngine _engine;
        public CommandBase ConfigureCommand { get; private set; }
        public EnableSyncLogSettingViewModel(SynchEngine engine)
        {
            _engine = engine;
            // Configure
            ConfigureCommand = new CommandBase((p) => OnConfigureCommand(p));
        }

        /// <summary>
        /// Opens the sync log settings dialog.
        /// </summary>
        public void OnConfigureCommand(object sender)
        {
            // Invoke runs the delegate on the dispatcher at background priority and blocks the
            // caller until it finishes, so pending work of higher priority is handled first.
            Dispatcher.Invoke(DispatcherPriority.Background,
                new System.Threading.SendOrPostCallback(delegate
                {
                    // The command parameter becomes the spinner's owner when it is a Window; any
                    // other value, including null, falls back to the active window.
                    Window owner = (sender != null) && (sender is Window) ? sender as Window : SyncWindowUtility.GetActiveWindow();
                    LogSettingsViewModel logSettingsViewModel = null;
                    OrganizerModel.LaunchWaitSpinnerDialog(
                            () =>
                            {
                                try
                                {
                                    logSettingsViewModel = new LogSettingsViewModel(_engine);
                                }
                                catch (Exception ex)
                                {
                                    // A failure is logged and leaves logSettingsViewModel null,
                                    // which the check below turns into a silent return with no
                                    // dialog.
                                    LogService.Logger.ErrorFormat("Failed to initiate LogSettingsViewModel: {0}", ex);
                                }
                            },
                            "SyncLogConfigTask",
                        Language.Configure,
                        Language.Wait,
                        null,
                        null,
                        owner);

                    if ((logSettingsViewModel == null) || !logSettingsViewModel.IsValid)
                    {
                        return;
                    }

                    LogSettingsView view = new LogSettingsView();
                    view.DataContext = logSettingsViewModel;
                    // The settings dialog is owned by the application's main window, not by the
                    // owner chosen above for the spinner.
                    view.Owner = Application.Current.MainWindow;
                    view.ShowDialog();
                }), null);
        }
    }
}
