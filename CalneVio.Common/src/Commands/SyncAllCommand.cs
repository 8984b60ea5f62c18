/*
 * Gathers the enabled sync tasks for the current device and decides whether to warn the user
 * before syncing. The decision uses the device class, the per-device media history and the
 * organizer state. Depending on the answer, it runs the tasks in a modal progress window, switches
 * to the Organizer navigation item, or stops. Execute calls ExecuteSyncAll, which gets a
 * MessageBoxResult from PromptWhenNotConfiguredForSyncAll, and that method builds its dialogs
 * through ShowSyncAllPrompt. The progress window is kept in a static field so that a device
 * disconnect can close it.
 */
using System;
using System.Windows.Input;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.Configuration;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Extensions;
using CalneVio.Common.ViewModel;
using CalneVio.Common.View;
using CalneVio.Common.Resources;
using System.Windows;
using CalneVio.Services.Device;
using CalneVio.Services.Configuration;
using System.ComponentModel;
using System.Collections.Generic;

namespace CalneVio.Common.Commands
{
    public class SyncAllCommand : ICommand
    {
        /// <summary>
        /// Static, so it is shared by all instances. It holds the most recently opened progress
        /// window so that OnDevicePropertyChanged can close it.
        /// </summary>
        private static TaskProgressView __syncAllTaskView;
        private IDevice _device;
        private EventHandler CanExecuteChangedHandler;
        
        public SyncAllCommand(IDevice device)
        {
            _device = device;

            if (_device != null)
            {
                _device.PropertyChanged += OnDevicePropertyChanged;
            }
        }

        public IDevice Device
        {
            get
            {
                return _device;
            }
            set
            {
                if (_device != null)
                {
                    _device.PropertyChanged -= OnDevicePropertyChanged;
                }

                _device = value;

                if (_device != null)
                {
                    _device.PropertyChanged += OnDevicePropertyChanged;
                }

                // Tells bound controls to query CanExecute again, because availability depends on
                // the device just assigned.
                Eventer.Raise(this, CanExecuteChangedHandler);
            }
        }

        private bool CanExecuteSyncAll
        {
            get
            {
                return _device != null && _device.IsConnected;
            }
        }

        public void Execute(object parameter)
        {
            ExecuteSyncAll();
        }

        public bool CanExecute(object parameter)
        {
            return CanExecuteSyncAll;
        }

        public event EventHandler CanExecuteChanged { add { CanExecuteChangedHandler += value; } remove { CanExecuteChangedHandler -= value; } }

        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only State changes are handled. The window is closed only when the new state is
            // Disconnected and a progress window has been opened.
            if (e.PropertyName.Equals("State"))
            {
                if (_device.State == DeviceState.Disconnected)
                {
                    if (__syncAllTaskView != null)
                    {
                        // The close is queued to the application's UI dispatcher. The field is
                        // checked again inside the action because the action runs later.
                        Application.Current.Dispatcher.BeginInvoke(new Action(
                            () =>
                            {
                                if (__syncAllTaskView != null)
                                    __syncAllTaskView.Close();                                
                            }));
                    }
                }
            }
        }
        
        private void ExecuteSyncAll()
        {
            //  make a list of all the tasks that are enabled
            List<TaskViewModel> taskList = new List<TaskViewModel>();
            // The empty list is passed to the enlist command to be filled with the enabled tasks.
            // Its Count decides the paths below.
            InternalCommands.EnlistSyncAllTasksCommand.Execute(taskList);

            // Cancel means do nothing and Yes means go to configuration. None (no prompt or a
            // suppressed prompt) and OK both lead to syncing.
            MessageBoxResult result = PromptWhenNotConfiguredForSyncAll(taskList);

            switch(result)
            {
                case MessageBoxResult.Cancel:
                    break;
                // Selects each navigation item whose text is exactly Organizer, so with several
                // matches the last one wins.
                case MessageBoxResult.Yes:
                    MainWindowViewModel mvm = DesktopApplication.Resolver.Resolve<MainWindowViewModel>();
                    foreach (IMainNavigationItemViewModel item in mvm.MainNavigationItems)
                    {
                        if (item.ItemText == "Organizer")
                        {
                            mvm.CurrentNavigationItem = item;
                        }
                    }
                    break;
                default:
                // Default is stacked with OK, so None lands here too. Example: a tablet with no
                // tasks whose media was synced before gets None, then sees the NoItemsToSync
                // prompt here.
                case MessageBoxResult.OK:
                    if (taskList.Count == 0)
                    {
                        ShowSyncAllPrompt(SyncAllPromptType.NoItemsToSync);
                    }
                    else
                    {
                        string description = string.Format(Language.SyncDescription, _device.FriendlyName);
                        TaskProgressViewModel tpvm = new TaskProgressViewModel(taskList, description);

                        // The window is stored before it is shown so that a disconnect during the
                        // modal sync can close it.
                        __syncAllTaskView = new TaskProgressView(tpvm);
                        __syncAllTaskView.ShowModalWindow();
                    }
                    break;
            }

            //Before exiting ensure Sync Time and Latest status on navigational pane is updated with latest time.
            ApplicationCommands.UpdateSyncTimeCommand.Execute(null);
        }

        /// <summary>
        /// DataOnly offers Configure, Sync anyway and Cancel. DataAndMedia and MediaOnly offer only
        /// Close. NoItemsToSync is the plain nothing-to-sync message.
        /// </summary>
        private enum SyncAllPromptType
        {
            DataOnly = 0,
            DataAndMedia = 1,
            NoItemsToSync = 2,
            MediaOnly = 3,
        }

        private MessageBoxResult ShowSyncAllPrompt(SyncAllPromptType promptType)
        {
            DesktopMessageBoxViewModel dvm = new DesktopMessageBoxViewModel();
            DesktopDialogWindow dlg = new DesktopDialogWindow(dvm);

            ICommand helpCommand = new CommandBase(p => { ApplicationCommands.HelpWindowCommand.Execute(HelpType.AboutDataSync); });
            ICommand help2Command = new CommandBase(p => { ApplicationCommands.HelpWindowCommand.Execute(HelpType.AboutmediaSync); });

            // A user-and-machine option, false by default, that hides the DataOnly, DataAndMedia
            // and MediaOnly dialogs.
            bool suppressSyncAllDialog = SimpleConfiguration.GetSetting<bool>(DesktopApplication.Resolver, "ApplicationOptions", ConfigurationLevel.UserMachine,
                                                                        "DisableSyncAllHelpDialog", false);
            switch (promptType)
            {
                case SyncAllPromptType.DataAndMedia:
                    if (!suppressSyncAllDialog)
                    {
                        dvm.Image = "/CalneVio.Common;component/Resources/warning.png";
                        dvm.MessageText = Language.NothingToSyncMessage;
                        dvm.ExplanationText = Language.SyncAllNoDataSyncDescNone;

                        dvm.Links.Add(new LinkViewModel(Language.SyncAllMoreDataSync, helpCommand));
                        dvm.Links.Add(new LinkViewModel(Language.SyncAllMoreMediaSync, help2Command));

                        // Replaces the view model's initial buttons so that Close, mapped to
                        // Cancel, is the only choice.
                        dvm.Buttons.Clear();
                        dvm.Buttons.Add(new DialogButton(Language.Close, MessageBoxResult.Cancel));

                        dlg.ShowModalWindow();
                    }
                    break;
                case SyncAllPromptType.DataOnly:
                    if (!suppressSyncAllDialog)
                    {
                        dvm.Image = "/CalneVio.Common;component/Resources/warning.png";
                        dvm.MessageText = Language.SyncAllNoDataSyncTitle;
                        dvm.ExplanationText = Language.SyncAllNoDataSyncDescMedia;

                        dvm.Links.Add(new LinkViewModel(Language.SyncAllMoreDataSync, helpCommand));
                        dvm.CheckField = Language.SyncAllDontShowAgain;

                        dvm.Buttons.Clear();
                        dvm.Buttons.Add(new DialogButton(Language.SyncAllConfigure, MessageBoxResult.Yes));
                        dvm.Buttons.Add(new DialogButton(Language.SyncAllSyncAnyway, MessageBoxResult.OK));
                        dvm.Buttons.Add(new DialogButton(Language.Cancel, MessageBoxResult.Cancel));

                        dlg.ShowModalWindow();
                    }
                    break;
                case SyncAllPromptType.MediaOnly:
                    if (!suppressSyncAllDialog)
                    {
                        dvm.Image = "/CalneVio.Common;component/Resources/warning.png";
                        dvm.MessageText = Language.NothingToSyncMessage;
                        dvm.ExplanationText = Language.SyncAllNoMediaDesc;

                        dvm.Links.Add(new LinkViewModel(Language.SyncAllMoreMediaSync, help2Command));

                        dvm.Buttons.Clear();
                        dvm.Buttons.Add(new DialogButton(Language.Close, MessageBoxResult.Cancel));

                        dlg.ShowModalWindow();
                    }
                    break;
                // This dialog is shown even when suppression is on. It always reports Cancel,
                // however the dialog was closed, so the caller ends without syncing.
                case SyncAllPromptType.NoItemsToSync:
                    dvm.Image = "/CalneVio.Common;component/Resources/warning.png";
                    dvm.MessageText = Language.NothingToSyncMessage;
                    dvm.ExplanationText = Language.NothingToSyncExplanation;
                    dlg.ShowModalWindow();
                    return MessageBoxResult.Cancel;
            }

            // Only the DataOnly dialog offers the check field. When it is ticked, the option is
            // stored as true and saved, so later suppressible prompts are skipped.
            if (dvm.CheckFieldState)
            {
                SimpleConfiguration.CommitSetting<bool>(DesktopApplication.Resolver, "ApplicationOptions", ConfigurationLevel.UserMachine,
                                                            "DisableSyncAllHelpDialog", dvm.CheckFieldState);
                SimpleConfiguration.SaveConfiguration(DesktopApplication.Resolver);
            }
            
            // A suppressed prompt reports None rather than a dialog result, and ExecuteSyncAll
            // treats None as permission to sync.
            return suppressSyncAllDialog ? MessageBoxResult.None : dvm.Result;
        }

        /// <summary>
        /// Handles the case for tablet and gallavia, where the device has data to sync, but the device
        /// may not have been configured to sync any data and/or had any media synced.
        /// </summary>
        /// <param name="taskList">List of tasks from the tasklist that can be run (data to sync)</param>
        private MessageBoxResult PromptWhenNotConfiguredForSyncAll(List<TaskViewModel> taskList)
        {
            bool hasDataToSync = false;
            bool hasMediaBeenSynced = false;
            // The PIN's text is the key for this device's HasMediaEverBeenSynced setting, which is
            // false when the setting is absent.
            uint pin = _device.PIN;
            if (!string.IsNullOrEmpty(pin.ToString()))
            {
                hasMediaBeenSynced = SimpleConfiguration.GetDeviceSetting<bool>(DesktopApplication.Resolver, "Media", _device.PIN.ToString(), 
                                                            "HasMediaEverBeenSynced", false);
            }
            
            if (ApplicationCommands.OrganizerSyncCommand != null && ApplicationCommands.OrganizerSyncCommand.CanExecute(null))
            {
                hasDataToSync = true;
            }

            // The tablet check compares against the enum member's name text, not the enum value.
            bool isTablet = object.Equals(_device.DeviceClass, DeviceClassType.Tablet.ToString());

            MessageBoxResult miscResult = MessageBoxResult.None;
            // With tasks, only a non-tablet without organizer data is warned (DataOnly). Without
            // tasks, a tablet is warned only if its media was never synced (MediaOnly). Every
            // other path not below returns None.
            if (taskList.Count > 0)
            {
                if (!isTablet && (!hasDataToSync))
                {
                    miscResult = ShowSyncAllPrompt(SyncAllPromptType.DataOnly);
                }
            }
            else
            {
                if (isTablet)
                {
                    if (!hasMediaBeenSynced)
                    {
                        miscResult = ShowSyncAllPrompt(SyncAllPromptType.MediaOnly);
                    }
                }
                else
                {
                    if (!hasDataToSync)
                    {
                        // Example: a non-tablet with no tasks, no organizer data and earlier media
                        // sync gets DataOnly. Choosing Sync anyway returns OK, and ExecuteSyncAll
                        // then finds the empty list and shows NoItemsToSync.
                        miscResult = ShowSyncAllPrompt(hasMediaBeenSynced ? SyncAllPromptType.DataOnly : SyncAllPromptType.DataAndMedia);
                    }
                    else
                    {
                        // Organizer data is configured but nothing is queued, so this prompt
                        // returns Cancel and ExecuteSyncAll does nothing further.
                        miscResult = ShowSyncAllPrompt(SyncAllPromptType.NoItemsToSync);
                    }
                }
            }

            return miscResult;
        }
    }
}
