/*
 * Backs a view that lists the LDAP certificate servers read from the device database and searches
 * the checked ones for certificates by first name, last name or email address. The constructor
 * reads the server list through a database operation, and UpdateLdapServerList refills the list on
 * the UI thread. SearchCommand opens a modal progress dialog whose Loaded event starts
 * SearchForCertificates as a thread-pool task. That worker sends every UI change, including any
 * credential prompt, back through Dispatcher and waits for each to finish. A stopped or outdated
 * run is detected through the volatile _searchCancelled flag and by comparing the worker's
 * progress view model with the progressViewModel field.
 */
namespace CalneVio.CertSync.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Security;
    using System.Windows;
    using System.Windows.Input;
    using Microsoft.Practices.Unity;
    using CalneVio.CertSync.Model;
    using CalneVio.Common;
    using CalneVio.Common.ViewModel;
    using CalneVio.Services.Device;
    using CalneVio.Services.Device.DatabaseAPI;
    using CalneVio.Services.Logging;
    using CalneVio.Services.Tasks;
    using Resx = CalneVio.CertSync.Resources.Language;
    using CalneVio.CertSync.View;
    using CalneVio.Common.Extensions;
    using System.Windows.Threading;

    /// <summary>
    /// SearchLDAPServerModel 
    /// </summary>
    public class SearchLDAPServersViewModel : ViewModelBase
    {        
        /// <summary>
        /// Holds the server library that turns device database records into server objects; it is
        /// created in the constructor and used by the database operation in UpdateLDAPServers.
        /// </summary>
        ICertSyncServerLib _CertSyncServerLib;
        private string _searchFirstName;
        private string _searchLastName;
        private string _searchEmailAddress;
        /// <summary>
        /// The progress view model of the search that is currently running; SearchForCertificates
        /// compares its own argument with this field and stops adding results once a newer search
        /// has replaced it.
        /// </summary>
        private CertSyncProgressViewModel progressViewModel;
        /// <summary>
        /// Written on the UI thread in OnCancelOperation and read by the thread-pool search loop,
        /// so volatile keeps the loop from working with a cached value.
        /// </summary>
        private volatile bool _searchCancelled;
        // List of LDAP Servers added
        public ObservableCollection<CertServer> LdapServerList;
        public ObservableCollection<ICertificate> CertificateList;
        public CertServer[] LDAPServers;
        /// <summary>
        /// For fetching the list of LDAP servers from UI side.
        /// </summary>
        public ObservableCollection<CertServer> LdapServerListProp
        {
            get { return LdapServerList; }
        }
        /// <summary>
        /// List of LDAP certificates that resulted from the search query.
        /// </summary>
        public ObservableCollection<ICertificate> CertificateResultsList
        {
            get { return CertificateList; }
        }

        /// <summary>
        /// Command Binding for the search button
        /// </summary>
        public ICommand SearchCommand { get; private set; }

        /// <summary>
        /// Command binding for importing the certs.
        /// </summary>
        public ICommand MarkForAdditionCommand { get; private set; }

        /// <summary>
        /// The command to the Add LDAP Servers button
        /// </summary>
        public ICommand LaunchLdapServersCommand { get; private set; }

        private Visibility _showPrgoress;
        /// <summary>
        /// ShowProgrss 
        /// </summary>
        public Visibility ShowPrgoress
        {
            get { return _showPrgoress; }
            set
            {
                _showPrgoress = value;

                // Raises the change under the property's own spelling, which is the name a binding
                // must use.
                OnPropertyChanged("ShowPrgoress");
            }
        }

        /// <summary>
        /// Initializes a new instance of the ViewModel.SearchLDAPServersViewModel class.
        /// </summary>
        public SearchLDAPServersViewModel()
        {
            // The shared library is initialized once; later instances find it non-null and skip
            // the call.
            if (CertSyncModel.CertSyncLib == null)
            {
                CertSyncModel.InitializeCertSyncLib();
            }
            new SyncOptionsViewModel();
            SyncOptionsViewModel.SetupConfiguration();
            if(_CertSyncServerLib==null)
            {
                _CertSyncServerLib = new ICertSyncServerLib();
            }
            EnableSearchView = false;
            LdapServerList = new ObservableCollection<CertServer>();
            CertificateList = new ObservableCollection<ICertificate>();
            // Progress shows while the servers load; UpdateLdapServerList hides it once the list
            // is filled, and the catch below hides it if reading fails, leaving an empty list.
            ShowPrgoress = Visibility.Visible;
            try
            {
                UpdateLDAPServers();
            }
            catch (System.Exception ex)
            {
                LogService.Logger.Error(ex);
                ShowPrgoress = Visibility.Collapsed;
            }
            SearchCommand = new CommandBase(
                delegate(object arg)
                {
                    _searchCancelled = false;
                    // Assigning the field marks this run as the current one for
                    // SearchForCertificates; the view model is disposed after the dialog has
                    // closed and Finish has run.
                    using (progressViewModel = new CertSyncProgressViewModel())
                    {
                        progressViewModel.Description=Resx.SearchLDAPServer;
                        ProgressDialog progressDialog = new ProgressDialog(progressViewModel);
                        progressViewModel.CancelEvent += new CertSyncProgressViewModel.CancelEventHandler(OnCancelOperation);
                        // The search starts only after the dialog is loaded, so the modal window
                        // exists before the worker begins sending updates; with no servers listed,
                        // no task is started.
                        progressDialog.Loaded += new RoutedEventHandler(
                            (sender, eventArgrs) =>
                            {
                                if (LdapServerList.Count > 0)
                                {
                                    Task searchLDAPTask = new Task("SearchLDAPTask");
                                    searchLDAPTask.AddOperation(new Operation(() => this.SearchForCertificates(progressViewModel)));
                                    searchLDAPTask.RunOnThreadPool();
                                }
                            });
                        // Returns once the dialog closes; Finish is also called on this path,
                        // which covers the case where no task was started.
                        progressDialog.ShowModalWindow();
                        progressViewModel.Finish();
                    }
                },
                delegate(object arg)
                {
                    // The search is offered only while at least one server is checked;
                    // UpdateLdapServerList checks every server it adds, so a freshly loaded
                    // non-empty list enables the button.
                    foreach (CertServer s in LdapServerList)
                    {
                        if (s.IsCheckedForSearch == true)
                        {
                            return true;
                        }
                    }
                    return false;
                });
            MarkForAdditionCommand = new CommandBase(
                delegate(object arg)
                {
                    // Marks each selected certificate as checked; unselected ones keep their
                    // current IsChecked value, so this only adds to the set.
                    foreach (ICertificate cert in CertificateResultsList)
                    {
                        if (cert.IsSelectedForAddition == true)    //add the cert that has been selected to the list so that it can be displayed later
                        {
                            cert.IsChecked = true;
                        }
                    }
                },
                delegate(object p) 
                {
                    // Enabled as soon as one result is selected for addition.
                    bool ret = false;
                    foreach (ICertificate cert in CertificateResultsList)
                    {
                        if (cert.IsSelectedForAddition == true)
                        {
                            ret = true;
                            break;
                        }
                    }
                    return ret;
                });
            LaunchLdapServersCommand = new CommandBase((arg) =>
            {
                // Opens the shared servers window for generic servers through the
                // SyncOptionsViewModel command.
                SyncOptionsViewModel.LaunchServersWindowCommand.Execute(ServerType.GenericServer)
    ;
            });
        }

        /// <summary>
        /// Runs on the UI thread through Dispatcher.Invoke. Every server gets IsCheckedForSearch
        /// set to true, so all of them are searched until the user unchecks some. The two
        /// notifications refresh the search button state and the server count label, both of which
        /// read LdapServerList.Count.
        /// </summary>
        private void UpdateLdapServerList(CertServer[] servers)
        {
            if (servers.Length > 0)
            {
                ShowPrgoress = Visibility.Collapsed;
            }
            LdapServerList.Clear();
            for (int j = 0; j < servers.Length; j++)
            {
                servers[j].IsCheckedForSearch = true;
                LdapServerList.Add(servers[j]);
            }
            ShowPrgoress = Visibility.Collapsed;
            OnPropertyChanged("EnableLDAPSearch");
            OnPropertyChanged("SearchServersText");
        }

        // Method to get the LDAP server list from the device
        private void UpdateLDAPServers()
        {
            // Maps a database name to the work to run against it; the command ignores any
            // parameter that is not a DatabaseOperationContext.
            Dictionary<string, CommandBase> operations = new Dictionary<string, CommandBase>();
            operations.Add(CertSyncConstants.CertOptionsDatabaseName, new CommandBase((p) =>
            {
                DatabaseOperationContext context = p as DatabaseOperationContext;
                if (context == null)
                {
                    return;
                }
                // The steps run in order: acquire the device database service, bind the record
                // access to it with the database handle, read the records, then count them. The
                // count sizes the array, so index i matches GetRecordAccessByIndex(i).
                IDatabaseService service = context.DbServiceAccessMgr.AcquireDeviceDbService();
                context.DbAccess.Initialize(service, context.DbInfo.Handle);
                context.DbAccess.ReadRecords(false);
                int count = context.DbAccess.GetRecordCount(true);
                IDatabaseRecord[] Records = new IDatabaseRecord[count];
                for (int i = 0; i < count; i++)
                {
                    DeviceDbRecordAccess recordAccess = context.DbAccess.GetRecordAccessByIndex(i);
                    Records[i] = recordAccess.Record;
                }

                // The raw records go to the server library, which then yields the LDAP certificate
                // servers. Invoke blocks this operation until the ObservableCollection has been
                // refilled on the UI thread.
                _CertSyncServerLib.SynchronizeServers(Records, Records.Length);
                Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(() => this.UpdateLdapServerList(_CertSyncServerLib.getLdapCertificateServers())));
            }));
            CertSyncModel model = new CertSyncModel();
            model.DeviceDatabaseOperation(operations, null);
        }

        //method to search for the certificates
        private void SearchForCertificates(CertSyncProgressViewModel progressViewModel)
        {
            // Queued first at Normal priority, so results that this run queues later at the same
            // priority are added after the clear.
            Dispatcher.BeginInvoke(new Action(() => CertificateList.Clear()));
            foreach (CertServer server in LdapServerList)
            {
                // Stops on cancel, or when a newer search has put a different view model in the
                // field, so an older worker does not mix its results into the new run.
                if (_searchCancelled || progressViewModel != this.progressViewModel)
                {
                    break;
                }
                if (server.IsCheckedForSearch)
                {
                    try
                    {
                        // Servers with AuthType 1 ask for credentials. The server's name and URL
                        // are put on this view model before the dialog, which is given this view
                        // model, opens. The worker waits until the dialog closes. Only a true
                        // result copies LDAPUserName and the plain-text form of LDAPPassword onto
                        // the server. A false or null result leaves the server's credentials as
                        // they were, and the search still runs.
                        if (server.AuthType == 1)
                        {
                            Nullable<bool> authResult = false;
                            Action showAuthDialog = () => {
                                LDAPServerShortName = server.Name;
                                LDAPServerName = server.Url;
                                LdapAuthView ldapAuthView = new LdapAuthView(this);
                                authResult = ldapAuthView.ShowModalWindow();
                            };
                            var op = Dispatcher.BeginInvoke(showAuthDialog);
                            op.Wait();
                            if (authResult != null && authResult.Value)
                            {
                                server.Username = LDAPUserName;
                                server.Password = StorePasswordPromptViewModel.ConvertToUnsecureString(LDAPPassword);
                            }
                        }

                        // Runs on the worker thread, so a slow server holds up only this loop and
                        // not the UI.
                        ICertificate[] result = server.Search(SearchFirstName, SearchLastName, SearchEmailAddress);
                        // Results are dropped if the run was cancelled or replaced while the
                        // server was being queried.
                        if (result != null && !_searchCancelled && progressViewModel == this.progressViewModel)
                        {
                            // Each result is tagged with the name of the server it came from
                            // before it is added. EnableSearchView has no change notification of
                            // its own, so both notifications are raised here; DisplaySearchText is
                            // its inverse. Waiting places this server's results before the next
                            // server is queried.
                            var op = Dispatcher.BeginInvoke(new Action(() =>
                            {
                                for (int i = 0; i < result.Length; i++)
                                {
                                    result[i].LDAPSearchServerName = server.Name;
                                    CertificateList.Add(result[i]);
                                }
                                if (CertificateList.Count > 0)
                                {
                                    EnableSearchView = true;
                                    OnPropertyChanged("EnableSearchView");
                                    OnPropertyChanged("DisplaySearchText");
                                }
                            }));
                            op.Wait();
                        }
                        
                    }
                    catch (System.Exception ex)
                    {
                        // A failure on one server ends the progress and stops the loop, so the
                        // remaining servers are not searched; Finish is then called again after
                        // the loop.
                        progressViewModel.Finish();
                        LogService.Logger.Debug("CertSync: Could not obtain search results... ", ex);
                        break;
                    }

                }
            }
            // stop spinning and exit
            progressViewModel.Finish();

        }
        /// <summary>
        /// Handles the progress dialog's cancel event. Setting the flag makes the worker stop at
        /// its next check; a query already under way still runs to its end, but its results are
        /// then dropped.
        /// </summary>
        internal void OnCancelOperation(object sender)
        {
            _searchCancelled = true;
            if (progressViewModel != null)
            {
                progressViewModel.Finish();
            }
        }
        /// <summary>
        /// True only when at least one server is listed and SearchQueryEntered holds. For example,
        /// two servers and an email of "a@b" give true, while two servers with all fields blank or
        /// whitespace give false.
        /// </summary>
        public bool EnableLDAPSearch
        {
            get
            { 
                 if (LdapServerList.Count > 0)
                { 
                    if(SearchQueryEntered) 
                        return true;
                    else
                        return false;
                } 
                 else
                     return false;
            }
        }
        /// <summary>
        /// A field counts only if it still has text after trimming: a first name of "   " is
        /// skipped, and a last name of "Li" makes the result true.
        /// </summary>
        public bool SearchQueryEntered
        {
            get
            {
                if (!string.IsNullOrEmpty(SearchFirstName) && SearchFirstName.Trim().Length > 0) 
                    return true;
                else if (!string.IsNullOrEmpty(SearchLastName) && SearchLastName.Trim().Length > 0)
                    return true;
                else if (!string.IsNullOrEmpty(SearchEmailAddress) && SearchEmailAddress.Trim().Length > 0)
                    return true;
                else
                    return false;
            }
        }

        public string SearchFirstName
        {
            get { return _searchFirstName; }
            set
            {
                // Each query setter raises EnableLDAPSearch rather than its own name, so the
                // search button is re-evaluated whenever any query field changes.
                _searchFirstName = value;
                OnPropertyChanged("EnableLDAPSearch");
            }
        }

        public string SearchLastName
        {
            get { return _searchLastName; }
            set
            {
                _searchLastName = value;
                OnPropertyChanged("EnableLDAPSearch");
            }

        }

        public string SearchEmailAddress
        {
            get { return _searchEmailAddress; }
            set
            {
                _searchEmailAddress = value;
                OnPropertyChanged("EnableLDAPSearch");
            }
        }
        /// <summary>
        /// Read after the authentication dialog, which is given this view model, returns true.
        /// </summary>
        public string LDAPUserName
        {
            get;set;
        }
        public SecureString LDAPPassword
        {
            get;set;
        }
        /// <summary>
        /// Set from the server just before the authentication dialog opens.
        /// </summary>
        public string LDAPServerShortName
        {
            get;set;
        }
        public string LDAPServerName
        {
            get;set;
        }
        /// <summary>
        /// Starts false and becomes true once a search adds a result; no code here sets it back to
        /// false, so it stays true on later searches even if they find nothing.
        /// </summary>
        public bool EnableSearchView
        {
            get;set;
        }

        /// <summary>
        /// Flag to display the empty settings for the search view
        /// </summary>
        public bool DisplaySearchText
        {
            get
            {
                return !EnableSearchView;
            }
        }

        /// <summary>
        /// String to be displayed on the search icon.
        /// </summary>
        public string SearchServersText
        {
            // Picks the wording by count: 1 uses the singular format, 3 gives the plural format
            // with 3, and 0 gives the no-servers text.
            get
            {
                if (LdapServerList.Count == 1)
                {
                    return string.Format(Resx.SearchServerCountSingle, LdapServerList.Count);
                }

                if (LdapServerList.Count > 0)
                {
                    return string.Format(Resx.SearchServerCount, LdapServerList.Count);
                }

                return Resx.NoServersAdded;
            }
        }
    }
}
