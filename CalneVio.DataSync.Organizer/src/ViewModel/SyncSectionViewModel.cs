/*
 * Backs a list row for one sync configuration, showing its name, database status, target organizer
 * and associated services. A click on the row's checkbox is deferred to the dispatcher; a row with
 * no target endpoint first runs the configure flow and becomes selected only if that flow leaves
 * an endpoint. The configure command builds a SyncConfigViewModel under a wait spinner and opens
 * SyncConfigView modally when services exist, or an error box when none do. The refresh callback
 * runs after the dialog, and the edited callback runs after every attempt. OperationIconSelector
 * picks a row's icon from the same database status and the configuration's direction.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Common.View;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.Organizer.Resources;
using CalneVio.DataSync.Organizer.View;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    internal class SyncSectionViewModel : ViewModelBase
    {
        public delegate void ConfigurationEditedCallback(PiCategory category);
        public delegate void OnError(string errorString);
        public delegate void RefreshSynchConfigSections ();

        private SynchEngine _engine;
        /// <summary>
        /// A public multicast delegate; the constructor adds the caller's refresh callback, which
        /// is invoked after the configure dialog closes.
        /// </summary>
        public RefreshSynchConfigSections refreshSynchConfigSections;
        /// <summary>
        /// Receives the configuration's Component after the configure command runs and after a
        /// change of selection.
        /// </summary>
        private ConfigurationEditedCallback _OnEdited;
        private OnError ShowError;
        /// <summary>
        /// Fixed at construction and used by CanConfigureSection and the icon selector, whereas the
        /// settable DbStatus drives Configurable and Organizer; setting DbStatus later does not
        /// change the command or the icon.
        /// </summary>
        private SyncDbStatus _dbStatus;
        private SynchProfile _profile;
        private IBasicSynchConfiguration _basicSynchConfiguration;

        public CommandBase ConfigureCommand { get; private set; }

        public SyncDbStatus SyncDbStatus
        {
            get
            {
                return _dbStatus;
            }
        }
        public SyncDbStatus DbStatus { get; set; }

        public SyncOperationType Operation { get; set; }

        public IBasicSynchConfiguration Configuration
        {
            get 
            {
                return this._basicSynchConfiguration;
            }
            private set 
            {
                this._basicSynchConfiguration = value;
            }
        }

        /// <summary>
        /// Does nothing if there is no callback or no configuration; otherwise it passes the
        /// configuration's Component, not the section itself.
        /// </summary>
        private void executeOnEdited()
        {
            // Notify subscribers of the _OnEdited event
            if (this._OnEdited != null && this._basicSynchConfiguration != null)
            {
                _OnEdited(this._basicSynchConfiguration.Component);
            }
        }

        public SyncSectionViewModel
        (
            IBasicSynchConfiguration config, 
            RefreshSynchConfigSections refreshSections, 
            SyncDbInfoCache dbInfo, 
            SynchEngine engine,
            SynchProfile profile,
            OnError onError, 
            ConfigurationEditedCallback OnEditComplete
        )
        {
            _engine = engine;
            _profile = profile;
            _basicSynchConfiguration = config;
            // config must be non-null because it is dereferenced here; the checkbox state starts
            // from its Selected flag.
            _selected = config.Selected;
            _OnEdited = OnEditComplete;

            _name = OrganizerModel.GetPimCategoryName(config.Component);

            // Automation ids come from the component's name: a component whose ToString is X gives
            // checkbox id X and button id ConfigureX.
            AutomationIDCheckBox = config.Component.ToString();
            this.AutomationIDButton = "Configure" + this.AutomationIDCheckBox;

            DbStatus = dbInfo.DbStatus;

            // executeOnEdited runs after every configure attempt, whether or not a dialog was
            // shown or anything changed.
            ConfigureCommand = new CommandBase(p => { OnConfigureSection(p); executeOnEdited();}
                                                                                                          , p => CanConfigureSection(p));
            refreshSynchConfigSections += refreshSections;
            _dbStatus = dbInfo.DbStatus;
            ShowError = onError;
            this._automationNameButton = OrganizerModel.GetSyncConfigTitle(config.Component);
            if (dbInfo.DbServices != null)
            {
                this.AssociatedServices = dbInfo.DbServices;
                // Only two or more services switch to the alternative category name; a single
                // service keeps the plain name.
                if (HasAssociatedServices)
                {
                    this._name = OrganizerModel.GetPimCategoryName(config.Component, true);
                }
            }
            DisplayAssociatedServicesCommand = new CommandBase(p => OnDisplayAssociatedServices(p));
        }

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            private set
            {
                _name = value;
            }
        }
        private string _automationNameButton;
        public string AutomationNameButton
        {
            get
            {
                return _automationNameButton;
            }
            private set
            {
                _automationNameButton = value;
            }
        }
        private string _automationIDcheckbox;
        public string AutomationIDCheckBox
        {
            get
            {
                return _automationIDcheckbox;
            }
            private set
            {
                _automationIDcheckbox = value;
            }
        }
        private string _automationIDButton;
        public string AutomationIDButton
        {
            get
            {
                return _automationIDButton;
            }
            private set
            {
                _automationIDButton = value;
            }
        }
        private bool _selected;
        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                // Logs the state before the click, because _selected has not changed yet.
                LogService.Logger.InfoFormat("[User UI Activation][main page]: User clicked on checkbox for {1}, it was {0}", this._selected ? "checked" : "unchecked", this._name);
                bool selection = value;  // We will use this value once the dispatched method is called. 
                // The setter does not change _selected itself; the getter keeps returning the old
                // state until the queued UpdateSelected runs at Background priority.
                base.Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback((a) => { UpdateSelected(selection); }), null);
            }
        }
        // These changes should take place on the UI thread so the context for the DispatcherPriority.Background work is maintained. 
        private void UpdateSelected(bool value)
        {
            bool wasSelected = this._selected;
            // Without a target endpoint, the requested value is ignored and the configure flow
            // runs modally. The row becomes selected only if that flow leaves an endpoint, so
            // checking an unconfigured row and cancelling the dialog leaves it unchecked.
            if (Configuration.TargetEndpoint == null)
            {
                LogService.Logger.InfoFormat("[User UI Activation][main page]: We are faking the following click on Configure button...");
                this.ConfigureCommand.Execute(null);
                if (Configuration.TargetEndpoint != null)
                {
                    _selected = true;
                }
                else
                {
                    _selected = false;   // If the check box was clicked we only want enable should the configure panel return an end point. 
                }
               
            }
            else
            {
                _selected = value;
            }
            // Only an actual change writes back to the configuration, calls the edited callback
            // and raises PropertyChanged.
            if (_selected != wasSelected)
            {
                if (_basicSynchConfiguration != null)
                {
                    _basicSynchConfiguration.Selected = _selected;
                }
                
                executeOnEdited();
                OnPropertyChanged("Selected");                            
            }            
        }
        private void OnConfigureSection (object sender)
        {
            LogService.Logger.InfoFormat("[User UI Activation][main page]: User clicked on Configure button for {0}", this._name);
            // Starts true, so unless the spinner's task finds at least one available service, the
            // error box is shown and the method returns.
            bool servicesUnavailable = true;
            SyncConfigView syncConfig = null;
            OrganizerModel.LaunchWaitSpinnerDialog(delegate
            {
                SyncConfigViewModel syncConfigVM = new SyncConfigViewModel(this, _engine, _profile, ShowError);
                // The availability check and the window creation run on the UI thread because WPF
                // windows must be created on their dispatcher's thread; Invoke blocks until that
                // work is done.
                this.Dispatcher.Invoke(DispatcherPriority.Background, new SendOrPostCallback((a) =>
                {
                servicesUnavailable = syncConfigVM.AvailableServices == null || syncConfigVM.AvailableServices.Count <= 0;
                    if (!servicesUnavailable)
                    {
                        syncConfig = new SyncConfigView(syncConfigVM);
                    }
                }), null);
            }, "ConfigureTask", Language.Configure, Language.Wait, null, null, (!(sender is Window)) ? SyncWindowUtility.GetActiveWindow() : (Window)sender);

            if (servicesUnavailable)
            {
                // We think this might be coming from a task thread when some services are disabled
                // and so we might call this from the task thread. 
            this.Dispatcher.Invoke
                (
                    DispatcherPriority.Background,
                new SendOrPostCallback
                    (
                        (a) =>
                        {
                            DesktopMessageBoxViewModel desktopMessageVM = new DesktopMessageBoxViewModel(MessageBoxButton.OK);
                            DesktopDialogWindow desktopDialogWin = new DesktopDialogWindow(desktopMessageVM);
                            desktopMessageVM.MessageText = Language.ServicesUnavailableErrorHeadLine;
                            desktopMessageVM.ExplanationText = Language.ServicesUnavailableErrorDescription;
                            desktopMessageVM.Image = "/CalneVio.Common;component/Resources/error.png";
                            // The owner is the sender when the command was given a window, and
                            // otherwise the active window; every dialog here uses the same rule.
                            desktopDialogWin.Owner = (!(sender is Window)) ? SyncWindowUtility.GetActiveWindow() : (Window)sender;
                            desktopDialogWin.ShowDialog();

                        }
                    )
                ,
                null
                );
                // Returning here skips the refresh callback; the edited callback still runs
                // afterwards from ConfigureCommand.
                return;
            }
            if (syncConfig != null)
            {
                syncConfig.Owner = (!(sender is Window)) ? SyncWindowUtility.GetActiveWindow() : (Window)sender;
                // ShowDialog blocks until the configuration window closes, so the refresh
                // callbacks run only after it is gone.
                syncConfig.ShowDialog();

                if (refreshSynchConfigSections != null)
                {
                    refreshSynchConfigSections();
                }
            }
        }

        private bool CanConfigureSection (object parameter)
        {
            // Any status other than Present disables the command.
            return (this._dbStatus == SyncDbStatus.Present);
        }
        public bool Configurable
        {
            get
            {
                // Reads the settable DbStatus, so it can differ from CanConfigureSection if
                // DbStatus is reassigned.
                return DbStatus == SyncDbStatus.Present;
            }
            private set
            {
            }
        }

        public string Organizer
        {
            get
            {
                // The status checks come first, so ReadOnly and NonExistent rows show their fixed
                // text without reading the endpoint; a configured row shows the names from
                // GetEndPointNames.
                if (DbStatus == SyncDbStatus.ReadOnly)
                {
                    return Language.OrganizerWireless;
                }

                if (DbStatus == SyncDbStatus.NonExistent)
                {
                    return Language.DeviceAppNotInstalled;
                }
                if (Configuration.TargetEndpoint == null)
                {
                    return "";
                }
                return OrganizerModel.GetEndPointNames(this.Configuration.TargetEndpoint.Value, this.Configuration.Component);
            }
        }

        public List<string> AssociatedServices { get; private set; }
        public bool HasAssociatedServices
        {
            get
            {
                return (AssociatedServices != null) && (AssociatedServices.Count > 1);
            }
        }
        public CommandBase DisplayAssociatedServicesCommand { get; private set; }
        private void OnDisplayAssociatedServices (object sender)
        {
            // Nothing is shown for a missing or empty list, but a single service is still listed
            // even though HasAssociatedServices is false.
            if (AssociatedServices == null || AssociatedServices.Count < 1)
            {
                return;
            }
            // The text is the description line, a blank line, then one BulletPointFormat line for
            // each service.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(Language.ShowServicesDescription);
            sb.AppendLine();
            foreach (string Service in AssociatedServices)
            {
                sb.AppendFormat(Language.BulletPointFormat, Service);
                sb.AppendLine();
            }
            {
                DesktopMessageBoxViewModel desktopMessageVM = new DesktopMessageBoxViewModel(MessageBoxButton.OK);
                {
                    DesktopDialogWindow desktopDialogWin = new DesktopDialogWindow(desktopMessageVM);
                    desktopMessageVM.MessageText = Language.ShowServicesHeadline;
                    desktopMessageVM.ExplanationText = sb.ToString();
                    desktopMessageVM.Image = "/CalneVio.Common;component/Resources/Info.png";
                    desktopDialogWin.Owner = (!(sender is Window)) ? SyncWindowUtility.GetActiveWindow() : (Window)sender;
                    desktopDialogWin.ShowDialog();
                }
            }
        }
    }



    /// <summary>
    /// The six templates are set from outside, typically in XAML resources; a template left unset
    /// makes SelectTemplate return null for its case.
    /// </summary>
    public class OperationIconSelector : DataTemplateSelector
    {
        public DataTemplate SynchronizeIcon { get; set; }
        public DataTemplate ImportIcon { get; set; }
        public DataTemplate ExportIcon { get; set; }
        public DataTemplate WirelessIcon { get; set; }
        public DataTemplate NoAppIcon { get; set; }
        public DataTemplate NoOpIcon { get; set; }

        /// <summary>
        /// The checks run in order: ReadOnly gives the wireless icon and NonExistent the no-app
        /// icon before the configuration is read. With an endpoint, import directions map to
        /// ImportIcon, export directions to ExportIcon, and Undefined to SynchronizeIcon. Items
        /// that are not sections, rows with no configuration or endpoint, and any other direction
        /// fall through to NoOpIcon.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            SyncSectionViewModel section = item as SyncSectionViewModel;

            if (section != null)
            {
                if (section.SyncDbStatus == SyncDbStatus.ReadOnly)
                {
                    return this.WirelessIcon;
                }

                if (section.SyncDbStatus == SyncDbStatus.NonExistent)
                {
                    return this.NoAppIcon;
                }

                // section.Configuration should only be null if the DbStatus is NonExistent
                // which would have the icon of NoAppIcon.  However, in rare cases the database
                // does not get loaded, thus no Configuration.
                if (section.Configuration != null)
                {
                    if (section.Configuration.TargetEndpoint != null)
                    {
                        switch (section.Configuration.Direction)
                        {
                            case SynchDirection.Import:
                            case SynchDirection.DeviceInitiatedImport:
                                return this.ImportIcon;
                            case SynchDirection.Export:
                            case SynchDirection.DeviceInitiatedExport:
                                return this.ExportIcon;
                            case SynchDirection.Undefined:
                                return this.SynchronizeIcon;
                        }
                    }
                }
            }
            return this.NoOpIcon;
        }
    }
}
