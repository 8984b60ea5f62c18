/*
 * Backs the CertSync options window and its CRL, OCSP and LDAP server windows. Filter,
 * security-level, auto-sync and random-number-seeding preferences go through a static preference
 * library. Server lists are kept in step with a static server library and the device's options
 * database. An add, edit or delete changes the server library first. SyncServers then opens a
 * progress dialog whose Loaded handler runs DoSyncServers, which passes the device records to
 * SynchronizeServers, applies the returned add, delete and update actions to the database and
 * commits. Server mode, CRL interval, failed-update notice and address-book search setters queue
 * closures in _persistedAPIValue, and ServersOkCommandExecute runs them in order. Libraries,
 * filter bits, selection lists and the CRL timer are static, shared with static callers such as
 * StartCRLTimer, and CleanUp drops the libraries and the timer.
 */
namespace CalneVio.CertSync.ViewModel
{
   using System;
   using System.Collections;
   using System.Collections.Generic;
   using System.Collections.ObjectModel;
   using System.ComponentModel;
   using System.Linq;
   using System.Windows;
   using System.Windows.Input;
   using System.Windows.Threading;
   using CalneVio.CertSync.Model;
   using CalneVio.CertSync.View;
   using CalneVio.Common;
   using CalneVio.Common.Extensions;
   using CalneVio.Common.View;
   using CalneVio.Common.ViewModel;
   using CalneVio.Services.Device;
   using CalneVio.Services.Device.DatabaseAPI;
   using CalneVio.Services.Tasks;

   using CertSyncModel = Model.CertSyncModel;
   using Handle = CalneVio.Services.Device.DatabaseAPI.RecordHandle;

   /// <summary>
   /// The CertSync options view model.
   /// </summary>
   public class SyncOptionsViewModel : ViewModelBase, IDeviceClient
   {
      /// <summary>
      /// Parameterless callback type for the deferred library writes held in _persistedAPIValue
      /// until the OK command runs them.
      /// </summary>
      private delegate void OptionsTask();

      //Variables
      private static Model.CertUsageFiltersTypes _certificateUsageFiltersBit;
      /// <summary>
      /// Tab filter bits, loaded with the usage filter bits in SetupConfiguration. Unlike the
      /// server settings, each change made through SetTabFilters is written to the preference
      /// library at once. Both fields are static, so every instance reads and changes the same
      /// bits.
      /// </summary>
      private static Model.CertTabFiltersTypes _certTabFiltersTypesBit;
      /// <summary>
      /// Working copy of the CRL mode flags, read from the server library in LoadServers. The Use*
      /// setters flip bits here and queue a closure that writes the field on OK. Each closure reads
      /// the field when it runs, not when it was queued, so every queued write stores the mode as
      /// it stands at OK time.
      /// </summary>
      private Model.ServerMode _crlServerMode;
      /// <summary>
      /// Working copy of the OCSP mode flags. It follows the same read-on-load and write-on-OK
      /// pattern as the CRL copy above.
      /// </summary>
      private Model.ServerMode _ocspServerMode;
      /// <summary>
      /// Static preference library, created once in SetupConfiguration and set to null by CleanUp.
      /// Getters that depend on it return a fixed default (false, -1 or null) while it is null, and
      /// setters skip the write.
      /// </summary>
      private static ICertSyncPreferenceLib _certSyncPrefLib;
      /// <summary>
      /// Static server library, created by IntitializeServerLib and set to null by CleanUp. Most
      /// server operations here check it for null and do nothing when it is missing.
      /// </summary>
      private static ICertSyncServerLib _CertSyncServerLib;
      /// <summary>
      /// Model whose DeviceDatabaseOperation runs the database commands built in
      /// UpdateDeviceDatabase and DoSyncServers.
      /// </summary>
      private Model.CertSyncModel _model = new Model.CertSyncModel();
      /// <summary>
      /// The ServersView created when the generic servers window is launched. It becomes the Owner
      /// of the CRL, OCSP and LDAP add and edit windows, and it stays null until the generic window
      /// has been opened once.
      /// </summary>
      private Window _mainServerWindow;
      /// <summary>
      /// Raw selection flags. For CRL and OCSP, the public Is*Selected getters also require the
      /// matching ModeSpecified bit.
      /// </summary>
      private bool _ocspServerSelected;
      private bool _crlServerSelected;
      private bool _ldapServerSelected;
      /// <summary>
      /// Pending server-library writes. Mode, interval, notification and search setters append
      /// here, and ServersOkCommandExecute invokes the entries in insertion order.
      /// </summary>
      private List<OptionsTask> _persistedAPIValue = new List<OptionsTask>();

      /// <summary>
      /// Maps the options database name to the command that works on it. UpdateDeviceDatabase and
      /// DoSyncServers each build a new dictionary before handing it to
      /// _model.DeviceDatabaseOperation.
      /// </summary>
      private Dictionary<string, CommandBase> _deviceDbCommands;
      /// <summary>
      /// Backing field for LdapViewServerCxn, whose setter also changes the port.
      /// </summary>
      private int _ldapViewServerCxn;
      private int _ldapViewServerAuth;

      /// <summary>
      /// Guards StartCRLTimer so that only one timer is created. CleanUp resets it, so a later call
      /// can start a new timer.
      /// </summary>
      private static Boolean _isCRLTimerStarted = false;
      /// <summary>
      /// Dispatcher timer whose Tick runs CRLServersUpdateTimedSync. It is static, so it outlives
      /// the view model instances that share it.
      /// </summary>
      private static DispatcherTimer _crlSyncTimer;
      /// <summary>
      /// Holds the most recent timed CRL update task. CleanUp only drops this reference and does
      /// not stop the task.
      /// </summary>
      private static Task _crlUpdateTimerTask;


      /// <summary>
      /// True while a connection test is running. While it is set, AddOrEditServerCommandCanExecute
      /// returns false.
      /// </summary>
      private bool _testingServerConnection;

      /// <summary>
      /// Fixed client name reported through IDeviceClient.
      /// </summary>
      public string Name
      {
         get { return "CertSyncOptions"; }
      }

      /// <summary>
      /// No status text is offered to IDeviceClient callers.
      /// </summary>
      public string Status
      {
         get { return null; }
      }

      /// <summary>
      /// Supplies no context strings: it returns false and leaves v unchanged.
      /// </summary>
      public bool LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
      {
         return false;
      }


      /// <summary>
      /// Initializes a new instance of the <see cref="SyncOptionsViewModel"/> class.
      /// </summary>
      public SyncOptionsViewModel()
      {
         // The Add/OK button in a server window starts disabled. The text-changed commands and
         // LaunchServerWindow enable it once a name and a URL are both present.
         CertServerAddOKButtonEnabled = false;

         // When disabling RNG seeding is not allowed and the stored setting is off, seeding is
         // switched on. SetupConfiguration runs further down, so if _certSyncPrefLib is still null
         // here, the getter gives false and the setter writes nothing and only raises the change.
         if(!DisableRNGChecbox && !InitializeRandomNumberGeneration)
         {
            InitializeRandomNumberGeneration = true;
         }
         // *** SERVER OPTIONS ***
         LaunchServersWindowCommand = new CommandBase(p =>
             LaunchServerWindow(ServerType.GenericServer)
         );

         // The command parameter names a CommandType ("Add" or any other value), which
         // SetupServerLaunchCommand parses. A parameter that is null or not a string becomes null,
         // and then nothing happens.
         LaunchLdapServerCommand = new CommandBase(p =>
                  SetupServerLaunchCommand(ServerType.LdapServer, p as string)
         );

         LaunchOcspServerCommand = new CommandBase(p =>
                  SetupServerLaunchCommand(ServerType.OcspServer, p as string)
         );

         LaunchCrlServerCommand = new CommandBase(p =>
                  SetupServerLaunchCommand(ServerType.CrlServer, p as string)
         );

         //Launches TestConnection on the created certificate server.
         TestLDAPServerConnectionCommand = new CommandBase(p => TestServerConnection(ServerType.LdapServer));

         TestOCSPServerConnectionCommand = new CommandBase(p => TestServerConnection(ServerType.OcspServer));

         TestCRLServerConnectionCommand = new CommandBase(p => TestServerConnection(ServerType.CrlServer));

         // The three add/edit commands share one CanExecute: they are blocked during a connection
         // test and whenever the Add button flag is false.
         AddOrEditCrlServer = new CommandBase(p => AddOrEditServerCommand(ServerType.CrlServer),
             p => AddOrEditServerCommandCanExecute());

         AddOrEditOcspServer = new CommandBase(p => AddOrEditServerCommand(ServerType.OcspServer),
             p=> AddOrEditServerCommandCanExecute());

         AddOrEditLdapServer = new CommandBase(p => AddOrEditServerCommand(ServerType.LdapServer),
             p => AddOrEditServerCommandCanExecute());

         // The parameter must be a string that names a ServerType. Enum.Parse throws for any other
         // name, and the cast throws for a value that is not a string.
         DeleteServer = new CommandBase(p =>
             ConfirmServerDelete((ServerType)Enum.Parse(typeof(ServerType), (string)p))
         );

         // Refreshes all CRL servers while a modal progress dialog is shown. updateCrlsNow runs on
         // the thread pool, and its outcome is only read after ShowDialog has returned.
         UpdateCrlServerNow = new CommandBase(p =>
         {
            if (_CertSyncServerLib != null)
            {
               string iconImgPath = null;
               string resultMessage = null;
               string resultDescription = null;

               bool result = true;

               CertSyncProgressViewModel progressViewModel = new CertSyncProgressViewModel();
               progressViewModel.CancelEvent += this.OnCancelOperation;
               progressViewModel.SyncContent = CertSync.Resources.Language.CRLServersOperation;
               progressViewModel.Description = CertSync.Resources.Language.UpdateCachedServers;
               ProgressDialog progressDialog = new ProgressDialog(progressViewModel);
               progressDialog.Owner = System.Windows.Application.Current.MainWindow;

               // The work starts from Loaded, so the dialog exists before the task can finish and
               // call Finish on its view model.
               progressDialog.Loaded += new RoutedEventHandler(delegate(Object sender, RoutedEventArgs eventArgrs)
               {
                  Task updateCrlsNowTask = new Task("updateCrlsNowTask");
                  updateCrlsNowTask.AddOperation(new Operation(() =>
                  {
                     result = _CertSyncServerLib.updateCrlsNow();
                  }));

                  // Completion step: it ends the progress display and has each listed CRL server
                  // refresh its shown last-update time.
                  updateCrlsNowTask.WhenComplete(new Operation(() =>
                  {
                     progressViewModel.Finish();
                     foreach (CertServer crl in CrlServers)
                     {
                        crl.UIRefreshLastUpdateTime();
                     }
                  }));

                  updateCrlsNowTask.RunOnThreadPool();
               });

               progressDialog.ShowDialog();

               // result selects either the checkmark icon with the success texts or the error icon
               // with the failure texts for the summary dialog.
               if (result == true)
               {
                  iconImgPath = "/CalneVio.Common;component/Resources/Checkmark_Frame_32x32.png";
                  resultMessage = CertSync.Resources.Language.CRLUpdateSucessMsg;
                  resultDescription = CertSync.Resources.Language.CRLUpdateSucessDescription;
               }
               else
               {
                  iconImgPath = "/CalneVio.CertSync;component/Resources/error.png";
                  resultMessage = CertSync.Resources.Language.CRLUpdateErrorMsg;
                  resultDescription = CertSync.Resources.Language.CRLUpdateErrorDescription;
               }
               MainViewModel.DisplayDialog(CertSync.Resources.Language.PasswordPromptTitle,
                                                                 iconImgPath,
                                                                 resultMessage,
                                                                 resultDescription);
            }
         });

         ServersOkCommand = new CommandBase(ob => ServersOkCommandExecute());

         // Makes sure the shared CertSyncLib exists. SetupConfiguration below initializes it again
         // whenever a device is present.
         if (Model.CertSyncModel.CertSyncLib == null)
         {
            Model.CertSyncModel.InitializeCertSyncLib();
         }

         // The collections must exist before LoadServers, because the dispatched refresh queued by
         // UpdateDeviceDatabase clears and refills them.
         this.CrlServers = new ObservableCollection<CertServer>();
         this.OcspServers = new ObservableCollection<CertServer>();
         this.LdapServers = new ObservableCollection<CertServer>();

         // The selection lists are static, so each new instance resets them to empty. The
         // CurrentSelected* getters depend on them being non-null.
         SelectedCrlServers = new List<CertServer>();
         SelectedOcspServers = new List<CertServer>();
         SelectedLdapServer = new List<CertServer>();

         
         
         
         
         
         // Both calls return early when no device is current. The libraries then stay null and the
         // lists stay empty.
         SetupConfiguration();
         LoadServers();

         // args[0] is the ServerType and args[1] is the current name text. The URL comes from the
         // bound property for that type. For example, name "Main" with an empty URL gives false,
         // and name "  " with any URL also gives false, because of the Trim calls.
         ServerNameTextChangedCommand = new CommandBase(arg =>
         {
            object[] args = arg as object[];
            if (args == null) return;

            string urlStr = "";
            string serverName = args[1] as string;
            ServerType serverType = ServerType.GenericServer;
            // A first element that is not a ServerType makes the cast throw. The error is logged
            // and the button state is left unchanged.
            try
            {
               serverType = (ServerType)args[0];
            }
            catch (Exception ex)
            {
               LogService.Logger.Error("SyncOptionsViewModel: Exception.", ex);
               return;
            }

            // GenericServer and any other type leave urlStr empty, which keeps the button
            // disabled.
            switch (serverType)
            {
               case ServerType.LdapServer:
                  urlStr = LdapViewServerUrl;
                  break;
               case ServerType.OcspServer:
                  urlStr = OcspViewServerUrl;
                  break;
               case ServerType.CrlServer:
                  urlStr = CrlViewServerUrl;
                  break;
               default:
                  break;
            }

            // CertServerAddOKButtonEnabled is a plain auto-property, so the change has to be
            // raised by hand for the binding to see it.
            this.CertServerAddOKButtonEnabled = !(string.IsNullOrEmpty(serverName.Trim()) || string.IsNullOrEmpty(urlStr.Trim()));
            //  added to solve issue with 
            // "Add" button behavior wrt going in/out of window
            this.OnPropertyChanged("CertServerAddOKButtonEnabled");
         });

         // The mirror of the name handler: args[1] is the URL text, and the name comes from the
         // bound property. There is no try here, so a bad args[0] throws out of the command.
         DisplayNameTextChangedCommand = new CommandBase(arg =>
         {
            object[] args = arg as object[];
            if (args == null) return;

            string nameStr = "";
            string serverUrl = args[1] as string;
            ServerType serverType = (ServerType)args[0];

            switch (serverType)
            {
               case ServerType.LdapServer:
                  nameStr = LdapViewServerName;
                  break;
               case ServerType.OcspServer:
                  nameStr = OcspViewServerName;
                  break;
               case ServerType.CrlServer:
                  nameStr = CrlViewServerName;
                  break;
               default:
                  break;
            }

            this.CertServerAddOKButtonEnabled = !(string.IsNullOrEmpty(nameStr.Trim()) || string.IsNullOrEmpty(serverUrl.Trim()));
            this.OnPropertyChanged("CertServerAddOKButtonEnabled");
         });
      }

      public ICommand ServerNameTextChangedCommand { get; set; }
      public ICommand DisplayNameTextChangedCommand { get; set; }

      /// <summary>
      /// Cancel handler for the CRL update progress dialog; it takes no action of its own.
      /// </summary>
      internal void OnCancelOperation(Object sender)
      {
      }


      //CRL Server Properties
      public string CrlViewServerName { get; set; }
      /// <summary>
      /// Plain auto-properties with no change notification. SetupServerLaunchCommand fills them
      /// before a window opens, and AddOrEditServerCommand and ConnectionTest read them.
      /// </summary>
      public string CrlViewServerUrl { get; set; }
      //OCSP Server Properties
      public string OcspViewServerName { get; set; }
      public string OcspViewServerUrl { get; set; }
      //LDAP Server Properties
      public string LdapViewServerName { get; set; }
      public string LdapViewServerUrl { get; set; }
      /// <summary>
      /// LDAP-only fields. The query, port, auth and connection type are passed to
      /// CreateLdapCertificateServer along with the name and URL.
      /// </summary>
      public string LdapViewServerQuery { get; set; }
      public int LdapViewServerPort { get; set; }
      public bool LdapViewServerCrawl { get; set; }

      /// <summary>
      /// Window titles, set by SetupServerLaunchCommand to the add or edit text before the window
      /// opens.
      /// </summary>
      public string CRLServerWindowTile { get; private set; }
      public string OCSPServerWindowTile { get; private set; }
      public string LDAPServerWindowTile { get; private set; }

      /// <summary>
      /// Setting the connection type also resets the port: the SSL value gives SSLLDAPPort, and any
      /// other value gives LDAPPort. Code that copies a stored port must therefore set this first
      /// and the port afterwards.
      /// </summary>
      public int LdapViewServerCxn
      {
         get
         {
            return _ldapViewServerCxn;
         }
         set
         {
            _ldapViewServerCxn = value;
            if (_ldapViewServerCxn == (int)Model.ConnectionTypes.SSL)
            {
               LdapViewServerPort = CertSyncConstants.SSLLDAPPort;
            }
            else
            {
               LdapViewServerPort = CertSyncConstants.LDAPPort;
            }

            this.OnPropertyChanged("LdapViewServerPort");
         }
      }

      /// <summary>
      /// Plain integer auth type. It has no change notification and no side effects.
      /// </summary>
      public int LdapViewServerAuth
      {
         get
         {
            return _ldapViewServerAuth;
         }
         set
         {
            _ldapViewServerAuth = value;
         }
      }

      /// <summary>
      /// Returns the first selected CRL server, or null when none is selected. It needs
      /// SelectedCrlServers to be non-null, which the constructor ensures.
      /// </summary>
      public static CertServer CurrentSelectedCrlServer
      {
         get
         {
            if (SelectedCrlServers.Count > 0)
               return SelectedCrlServers[0];
            else
               return null;
         }
      }

      /// <summary>
      /// Static multi-selection. Delete acts on every entry, while edit and the CurrentSelected
      /// getter use only the first.
      /// </summary>
      public static List<CertServer> SelectedCrlServers { get; set; }

      public static CertServer CurrentSelectedOcspServer
      {
         get 
         {
            if (SelectedOcspServers.Count > 0)
               return SelectedOcspServers[0];
            else
               return null;
         }
      }

      public static List<CertServer> SelectedOcspServers { get; set; }

      public static CertServer CurrentSelectedLdapServer
      {
         get 
         {
            if (SelectedLdapServer.Count > 0)
               return SelectedLdapServer[0];
            else
               return null;
         }
      }

      public static List<CertServer> SelectedLdapServer { get; set; }

      /// <summary>
      /// SetupServerLaunchCommand records whether a window was opened for Add or Edit, and
      /// AddOrEditServerCommand branches on these values.
      /// </summary>
      public static CommandType CrlCommandType { get; set; }
      public static CommandType OcspCommandType { get; set; }
      public static CommandType LdapCommandType { get; set; }

      /// <summary>
      /// Opens the generic servers window. It is static and is replaced by every new instance.
      /// </summary>
      public static CommandBase LaunchServersWindowCommand { get; set; }
      public CommandBase LaunchLdapServerCommand { get; set; }
      public CommandBase LaunchOcspServerCommand { get; set; }
      public CommandBase LaunchCrlServerCommand { get; set; }
      public CommandBase TestLDAPServerConnectionCommand { get; set; }
      public CommandBase TestOCSPServerConnectionCommand { get; set; }
      public CommandBase TestCRLServerConnectionCommand { get; set; }
      public CommandBase AddOrEditCrlServer { get; set; }
      public CommandBase AddOrEditOcspServer { get; set; }
      public CommandBase AddOrEditLdapServer { get; set; }
      public CommandBase DeleteServer { get; set; }
      public CommandBase UpdateCrlServerNow { get; set; }
      public CommandBase ServersOkCommand { get; set; }

      /// <summary>
      /// Loads the server lists from the device. The command reads every record in the options
      /// database and hands them to SynchronizeServers, whose returned actions are ignored. It then
      /// refreshes the three lists from the library. Unlike DoSyncServers, it writes nothing back
      /// to the database.
      /// </summary>
      private void UpdateDeviceDatabase()
      {
         // Associate Devices Database commands
         _deviceDbCommands = new Dictionary<string, CommandBase>();

         _deviceDbCommands.Add(CertSyncConstants.CertOptionsDatabaseName,
            new CommandBase(
               delegate(object p)
               {
                  DatabaseOperationContext opCtx = p as DatabaseOperationContext;
                  if (opCtx == null)
                     return;

                  // The database service is acquired, and DbAccess is bound to this database's
                  // handle, before any read.
                  IDatabaseService dbSvc = opCtx.DbServiceAccessMgr.AcquireDeviceDbService();
                  opCtx.DbAccess.Initialize(dbSvc, opCtx.DbInfo.Handle);

                  int recordCount = -1;
                  if (opCtx.DbAccess.ReadRecords(false))
                  {
                     recordCount = opCtx.DbAccess.GetRecordCount(true);
                  }


                  {
                     // A failed read leaves the count at -1; no records are passed on then, and
                     // the lists are still loaded from the server library.
                     IDatabaseRecord[] databaseRecords = new IDatabaseRecord[Math.Max(recordCount, 0)];
                     for (int i = 0; i < recordCount; ++i)
                     {
                        DeviceDbRecordAccess recAccess = opCtx.DbAccess.GetRecordAccessByIndex(i);
                        databaseRecords[i] = recAccess.Record;

                     }

                     // The lists shown afterwards are read from the server library, not from the
                     // records themselves.
                     _CertSyncServerLib.SynchronizeServers(databaseRecords, databaseRecords.Length);

                     // The bound ObservableCollections are refilled through this object's
                     // dispatcher instead of directly, because WPF collections must be changed on
                     // the thread that owns their view.
                     base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                     {
                        UpdateCrlServerList(_CertSyncServerLib.getCrlCertificateServers());
                        UpdateLdapServerList(_CertSyncServerLib.getLdapCertificateServers());
                        UpdateOcspServerList(_CertSyncServerLib.getOcspCertificateServers());
                     }));

                  }

               }
               )
               );

         _model.DeviceDatabaseOperation(_deviceDbCommands, null);
      }


      /// <summary>
      /// method that sets up server view properties
      /// </summary>
      /// <param name="serverType">LdapServer, OcspServer, or CrlServer.</param>
      /// <param name="_commandType">The command type to perform on said server.</param>
      private void SetupServerLaunchCommand(ServerType serverType, string _commandType)
      {
         if (_commandType == null)
         {
            return;
         }

         CommandType commandType = (CommandType)Enum.Parse(typeof(CommandType), _commandType);
         switch (serverType)
         {
            case ServerType.LdapServer:
               if (commandType == CommandType.Add)
               {
                  // The LDAP add defaults are auth 0, no crawl, connection type 0 and the plain
                  // LDAP port.
                  LDAPServerWindowTile = CertSync.Resources.Language.LDAPServersTitleAdd;
                  LdapCommandType = CommandType.Add;
                  LdapViewServerName = String.Empty;
                  LdapViewServerUrl = String.Empty;
                  LdapViewServerAuth = 0;
                  LdapViewServerCrawl = false;
                  LdapViewServerCxn = 0;
                  LdapViewServerPort = CertSyncConstants.LDAPPort;
                  LdapViewServerQuery = String.Empty;
               }
               else
               {
                  LDAPServerWindowTile = CertSync.Resources.Language.LDAPServersTitleEdit;
                  LdapCommandType = CommandType.Edit;
                  if (CurrentSelectedLdapServer == null)
                  {
                     return;
                  }
                  LdapViewServerName = CurrentSelectedLdapServer.Name;
                  LdapViewServerUrl = CurrentSelectedLdapServer.Url;
                  LdapViewServerAuth = CurrentSelectedLdapServer.AuthType;
                  LdapViewServerCrawl = CurrentSelectedLdapServer.CrawlServer;
                  // The connection type is set before the port because its setter resets the port.
                  // This order lets the server's own port win, for example a stored port on a
                  // non-SSL server.
                  LdapViewServerCxn = CurrentSelectedLdapServer.ConnectionType;
                  LdapViewServerPort = CurrentSelectedLdapServer.Port;
                  LdapViewServerQuery = CurrentSelectedLdapServer.BaseQuery;
               }
               break;
            case ServerType.OcspServer:
               if (commandType == CommandType.Add)
               {
                  OCSPServerWindowTile = CertSync.Resources.Language.OCSPServersTitleAdd;
                  OcspCommandType = CommandType.Add;
                  OcspViewServerName = String.Empty;
                  OcspViewServerUrl = String.Empty;
               }
               else
               {
                  OCSPServerWindowTile = CertSync.Resources.Language.OCSPServersTitleEdit;
                  OcspCommandType = CommandType.Edit;
                  if (CurrentSelectedOcspServer == null)
                  {
                     return;
                  }
                  OcspViewServerName = CurrentSelectedOcspServer.Name;
                  OcspViewServerUrl = CurrentSelectedOcspServer.Url;
               }
               break;
            case ServerType.CrlServer:
               if (commandType == CommandType.Add)
               {
                  CRLServerWindowTile = CertSync.Resources.Language.CRLServersTitleAdd;
                  CrlCommandType = CommandType.Add;
                  CrlViewServerName = String.Empty;
                  CrlViewServerUrl = string.Empty;
               }
               else
               {
                  CRLServerWindowTile = CertSync.Resources.Language.CRLServersTitleEdit;
                  CrlCommandType = CommandType.Edit;
                  if (CurrentSelectedCrlServer == null)
                  {
                     return;
                  }
                  CrlViewServerName = CurrentSelectedCrlServer.Name;
                  CrlViewServerUrl = CurrentSelectedCrlServer.Url;
               }
               break;
         }
         // The window is modal, so this line runs after it closes. IsCrlServerSpecified is raised
         // again because the CRL list may have changed.
         LaunchServerWindow(serverType);
         this.OnPropertyChanged("IsCrlServerSpecified");
      }

      /// <summary>
      /// Applies the queued library writes in the order the setters added them. Nothing runs when
      /// the server library is missing.
      /// </summary>
      private void ServersOkCommandExecute()
      {
         if (_CertSyncServerLib == null)
         {
            return;
         }
         for (int i = 0; i < _persistedAPIValue.Count; ++i)
         {
            _persistedAPIValue[i]();
         }
      }

      /// <summary>
      /// GenericServer creates the ServersView and keeps it as the owner for later windows. Each
      /// other type gets a new window bound to this view model, and its Add button state is
      /// computed from the current fields. Every window is shown modally over the active window.
      /// </summary>
      private void LaunchServerWindow(ServerType serverType)
      {
         Window window = null;

         switch (serverType)
         {
            case ServerType.LdapServer:
               window = new LDAPServerView();
               break;
            case ServerType.OcspServer:
               window = new OCSPServerView();
               break;
            case ServerType.CrlServer:
               window = new CRLServerView();
               break;
            case ServerType.GenericServer:
               _mainServerWindow = new ServersView(this);
               break;
            default:
               break;
         }
         if (serverType != ServerType.GenericServer)
         {
            window.DataContext = this;
            window.Owner = _mainServerWindow;
            this.CertServerAddOKButtonEnabled = checkTextBoxValues(serverType);
            window.ShowModalWindow(Model.CertSyncModel.GetActiveWindow());
         }
         else
         {
            _mainServerWindow.DataContext = this;
            _mainServerWindow.ShowModalWindow(Model.CertSyncModel.GetActiveWindow());
         }
      }

      /// <summary>
      /// Returns true only when both the name and the URL are non-empty. Unlike the text-changed
      /// commands it does not trim, so a name made only of spaces passes here.
      /// </summary>
      private bool checkTextBoxValues(ServerType serverType)
      {
         bool returnValue = false;
         switch (serverType)
         {
            case ServerType.LdapServer:
               returnValue = !string.IsNullOrEmpty(LdapViewServerName) && !string.IsNullOrEmpty(LdapViewServerUrl);
               break;
            case ServerType.OcspServer:
               returnValue = !string.IsNullOrEmpty(OcspViewServerName) && !string.IsNullOrEmpty(OcspViewServerUrl);
               break;
            case ServerType.CrlServer:
               returnValue = !string.IsNullOrEmpty(CrlViewServerName) && !string.IsNullOrEmpty(CrlViewServerUrl);
               break;
            default:
               break;
         }
         return returnValue;
      }

      /// <summary>
      /// Starts the periodic CRL refresh, at most once until CleanUp. The flag is tested without
      /// the lock as a fast path, then tested again inside the lock before the timer is built. An
      /// interval of 6 gives a 6-hour TimeSpan and a tick every 6 hours, while 0 or less starts
      /// nothing.
      /// </summary>
      public static void StartCRLTimer()
      {
         if (_isCRLTimerStarted)
         {
            return;
         }

         // With no current device the library stays null, CrlTimerUpdateHours returns -1, and the
         // method returns below.
         IntitializeServerLib();
         int crlUpdateInterval = CrlTimerUpdateHours;
         if (crlUpdateInterval <= 0)
         {
            // Not enabled
            return;
         }

         try
         {
            lock (_timerLock)
            {
               if (_isCRLTimerStarted)
               {
                  return;
               }
               // DispatcherTimer binds to the calling thread's dispatcher, so Tick runs on that
               // thread.
               _crlSyncTimer = new DispatcherTimer(DispatcherPriority.Normal);
               _crlSyncTimer.Tick += new EventHandler(_crlSyncTimer_Tick);
               _crlSyncTimer.Interval = new TimeSpan(crlUpdateInterval, 0, 0);
               _crlSyncTimer.IsEnabled = true;
               _crlSyncTimer.Start();
               _isCRLTimerStarted = true;
            }
         }
         catch (Exception e)
         {
            LogService.Logger.ErrorFormat("Failed to start CertSync CRL timer. {0} ", e);
         }
      }

      /// <summary>
      /// Each tick starts one timed CRL update.
      /// </summary>
      private static void _crlSyncTimer_Tick(object sender, EventArgs e)
      {
         CRLServersUpdateTimedSync();
      }

      /// <summary>
      /// Skips the update when there is no server library, when the library's stored mode lacks
      /// ModeSpecified, or when it lists no CRL servers. Otherwise updateCrlsNow runs on the thread
      /// pool. Success is silent, and a failure shows an error dialog through the model's
      /// dispatcher.
      /// </summary>
      internal static void CRLServersUpdateTimedSync()
      {
         if (_CertSyncServerLib != null)
         {
            string iconImgPath = null;
            string resultMessage = null;
            string resultDescription = null;

            // Make sure it is enabled
            if (!IsUseCrlServerSpecifiedChecked)
            {
               return;
            }

            // check number of crl servers
            if (_CertSyncServerLib.getCrlCertificateServers().Count() < 1)
            {
               LogService.Logger.Info("No Crl Certificate Servers to update");
               return;
            }

            bool result = true;

            // Kept in a static field so that CleanUp can drop the reference.
            _crlUpdateTimerTask = new Task("CRLUpdateTimerTask");
            _crlUpdateTimerTask.AddOperation(new Operation(() =>
            {
               result = _CertSyncServerLib.updateCrlsNow();
               if (result == false)
               {
                  iconImgPath = "/CalneVio.CertSync;component/Resources/error.png";
                  resultMessage = CertSync.Resources.Language.CRLUpdateErrorMsg;
                  resultDescription = CertSync.Resources.Language.CRLUpdateErrorDescription;

                  CertSyncModel.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                  {
                     MainViewModel.DisplayDialog(CertSync.Resources.Language.PasswordPromptTitle,
                                                                       iconImgPath,
                                                                       resultMessage,
                                                                       resultDescription);
                  }));
               }
            }));

            _crlUpdateTimerTask.RunOnThreadPool();
         }
      }

      /// <summary>
      /// Raises a change on each set. It is written from the test task's operations, and it feeds
      /// the add/edit CanExecute.
      /// </summary>
      public bool TestingServerConnection
      {
         get
         {
            return _testingServerConnection;
         }

         set
         {
            _testingServerConnection = value;
            this.OnPropertyChanged("TestingServerConnection");
         }
      }
      /// <summary>
      /// Tests the server described by the current window fields on the thread pool, then shows the
      /// outcome in a modal dialog on the UI thread through Dispatcher.Invoke. The testing flag is
      /// cleared on completion, and also in ExceptionDelegate when the work throws.
      /// </summary>
      private void TestServerConnection(ServerType serverType)
      {
         bool ConnectionStatus = false;

         Task testconnectionTask = new Task("Test Server Connection Task");
         testconnectionTask.AddOperation(new Operation(() =>
         {
            this.TestingServerConnection = true;
            ConnectionStatus = ConnectionTest(serverType);

         }));

         testconnectionTask.WhenComplete(new Operation(() =>
         {
            this.TestingServerConnection = false;
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
               DesktopMessageBoxViewModel messageBoxViewModel = new DesktopMessageBoxViewModel();
               DesktopDialogWindow dialog = new DesktopDialogWindow(messageBoxViewModel);

               // A success shows explanation text, but the failure branch sets none.
               if (ConnectionStatus)
               {
                  messageBoxViewModel.MessageText = CertSync.Resources.Language.ConnectionTestTitleSuccessful;
                  messageBoxViewModel.Title = CertSync.Resources.Language.ConnectionTestTitleSuccessful;
                  messageBoxViewModel.ExplanationText = CertSync.Resources.Language.ConnectionTestSuccessfulDesc;
                  messageBoxViewModel.Image = "/CalneVio.CertSync;component/Resources/Success_32x32.png";
               }
               else
               {
                  messageBoxViewModel.MessageText = CertSync.Resources.Language.ConnectionTestUnSuccessfulDesc;
                  messageBoxViewModel.Title = CertSync.Resources.Language.ConnectionTestTitleUnSuccessful;
                  messageBoxViewModel.Image = "/CalneVio.CertSync;component/Resources/error.png";
               }
               dialog.ShowModalWindow();
            }));
         }));

         testconnectionTask.ExceptionDelegate = delegate(Exception ex)
         {
            LogService.Logger.Error("Test Server Connection exception", ex);
            this.TestingServerConnection = false;
            return false;
         };

         testconnectionTask.RunOnThreadPool();
      }

      /// <summary>
      /// Saves the window fields for one server type. The name and URL are trimmed first. Edit
      /// deletes the selected server by Uid, then creates and adds a new one and clears the fields.
      /// Add checks for a duplicate name, then creates and adds. SyncServers runs at the end in
      /// every case, even after a duplicate prompt.
      /// </summary>
      private void AddOrEditServerCommand(ServerType serverType)
      {
         CertServer certServer;
         switch (serverType)
         {
            case ServerType.CrlServer:
               CrlViewServerName = string.IsNullOrEmpty(CrlViewServerName) ? string.Empty : CrlViewServerName.Trim();
               CrlViewServerUrl = string.IsNullOrEmpty(CrlViewServerUrl) ? string.Empty : CrlViewServerUrl.Trim();
               if (CrlCommandType == CommandType.Edit)
               {
                  if (CurrentSelectedCrlServer == null)
                  {
                     return;
                  }

                  // The selected server is looked up in CrlServers by Uid. If it is not in the
                  // list, nothing changes.
                  foreach (CertServer crl in CrlServers)
                  {
                     if (crl.Uid == CurrentSelectedCrlServer.Uid)
                     {
                        if (_CertSyncServerLib != null)
                        {
                           // The comparison ignores case, so renaming "Main" to "MAIN" counts as
                           // unchanged and skips the duplicate check. Without this test, keeping
                           // the same name would always match the server itself.
                           if (string.Compare(CurrentSelectedCrlServer.Name, CrlViewServerName, true) != 0)
                           {
                              if (checkForDuplicateServerName(CrlViewServerName, CrlServers))
                              {
                                 showDuplicatePrompt();
                                 // On a duplicate, the loop exits with the library and the fields
                                 // untouched.
                                 break;
                              }
                           }
                           try
                           {
                              // A failed delete is only logged. The replacement is still created
                              // and added.
                              _CertSyncServerLib.deleteCrlCertificateServer(CurrentSelectedCrlServer.Uid);
                           }
                           catch (Exception exception)
                           {
                              LogService.Logger.ErrorFormat("Could not delete CRL server: ", exception);
                           }
                           certServer = _CertSyncServerLib.CreateCrlCertificateServer(CrlViewServerName, CrlViewServerUrl);
                           _CertSyncServerLib.AddCrlCertificateServer(certServer);
                           UpdateCrlServerList(_CertSyncServerLib.getCrlCertificateServers());
                           // Clearing the fields makes the next window start blank.
                           CrlViewServerName = CrlViewServerUrl = null;
                        }
                        break;
                     }
                  }
               }
               else
               {
                  if (_CertSyncServerLib != null)
                  {
                     if (checkForDuplicateServerName(CrlViewServerName, CrlServers))
                     {
                        showDuplicatePrompt();
                     }
                     else
                     {
                        certServer = _CertSyncServerLib.CreateCrlCertificateServer(CrlViewServerName, CrlViewServerUrl);
                        _CertSyncServerLib.AddCrlCertificateServer(certServer);
                        UpdateCrlServerList(_CertSyncServerLib.getCrlCertificateServers());
                     }
                  }
               }
               this.OnPropertyChanged("CrlServers");
               break;
            case ServerType.OcspServer:
               OcspViewServerName = string.IsNullOrEmpty(OcspViewServerName) ? string.Empty : OcspViewServerName.Trim();
               OcspViewServerUrl = string.IsNullOrEmpty(OcspViewServerUrl) ? string.Empty : OcspViewServerUrl.Trim();

               // Same flow as the CRL branch, applied to the OCSP list and OCSP library calls.
               if (OcspCommandType == CommandType.Edit)
               {
                  if (CurrentSelectedOcspServer == null)
                  {
                     return;
                  }

                  foreach (CertServer ocsp in OcspServers)
                  {
                     if (ocsp.Uid == CurrentSelectedOcspServer.Uid)
                     {
                        if (_CertSyncServerLib != null)
                        {
                           if (string.Compare(CurrentSelectedOcspServer.Name, OcspViewServerName, true) != 0)
                           {
                              if (checkForDuplicateServerName(OcspViewServerName, OcspServers))
                              {
                                 showDuplicatePrompt();
                                 break;
                              }
                           }
                           try
                           {
                              _CertSyncServerLib.deleteOcspCertificateServer(CurrentSelectedOcspServer.Uid);
                           }
                           catch (Exception exception)
                           {
                              LogService.Logger.ErrorFormat("Could not delete Ocsp server: ", exception);
                           }
                           certServer = _CertSyncServerLib.CreateOcspCertificateServer(OcspViewServerName, OcspViewServerUrl);
                           _CertSyncServerLib.AddOcspCertificateServer(certServer);
                           UpdateOcspServerList(_CertSyncServerLib.getOcspCertificateServers());
                           OcspViewServerName = OcspViewServerUrl = null;
                        }
                        break;
                     }
                  }
               }
               else
               {
                  if (_CertSyncServerLib != null)
                  {
                     if (checkForDuplicateServerName(OcspViewServerName, OcspServers))
                     {
                        showDuplicatePrompt();
                     }
                     else
                     {
                        certServer = _CertSyncServerLib.CreateOcspCertificateServer(OcspViewServerName, OcspViewServerUrl);
                        _CertSyncServerLib.AddOcspCertificateServer(certServer);
                        UpdateOcspServerList(_CertSyncServerLib.getOcspCertificateServers());
                     }
                  }
               }
               this.OnPropertyChanged("OcspServers");
               break;
            case ServerType.LdapServer:
               LdapViewServerName = string.IsNullOrEmpty(LdapViewServerName) ? string.Empty : LdapViewServerName.Trim();
               LdapViewServerUrl = string.IsNullOrEmpty(LdapViewServerUrl) ? string.Empty : LdapViewServerUrl.Trim();
               // Same flow as the CRL branch, but an LDAP server also carries the query, port,
               // auth and connection type.
               if (LdapCommandType == CommandType.Edit)
               {
                  if (CurrentSelectedLdapServer == null)
                  {
                     return;
                  }

                  foreach (CertServer ldap in LdapServers)
                  {
                     if (ldap.Uid == CurrentSelectedLdapServer.Uid)
                     {
                        if (_CertSyncServerLib != null)
                        {
                           if (string.Compare(CurrentSelectedLdapServer.Name, LdapViewServerName, true) != 0)
                           {
                              if (checkForDuplicateServerName(LdapViewServerName, LdapServers))
                              {
                                 showDuplicatePrompt();
                                 break;
                              }
                           }
                           try
                           {
                              _CertSyncServerLib.deleteLdapCertificateServer(CurrentSelectedLdapServer.Uid);
                           }
                           catch (Exception exception)
                           {
                              LogService.Logger.ErrorFormat("Could not delete Ldap server: ", exception);
                           }
                           certServer = _CertSyncServerLib.CreateLdapCertificateServer(LdapViewServerName, LdapViewServerUrl, LdapViewServerQuery, LdapViewServerPort, LdapViewServerAuth, LdapViewServerCxn);
                           _CertSyncServerLib.AddLdapCertificateServer(certServer);
                           UpdateLdapServerList(_CertSyncServerLib.getLdapCertificateServers());
                           // The fields return to the add defaults. Setting Cxn to 0 resets the
                           // port, and the port is then set to LDAPPort again explicitly.
                           LdapViewServerName = null;
                           LdapViewServerUrl = null;
                           LdapViewServerAuth = 0;
                           LdapViewServerCrawl = false;
                           LdapViewServerCxn = 0;
                           LdapViewServerPort = CertSyncConstants.LDAPPort;
                           LdapViewServerQuery = null;
                        }
                        break;
                     }
                  }
               }
               else
               {
                  if (_CertSyncServerLib != null)
                  {
                     if (checkForDuplicateServerName(LdapViewServerName, LdapServers))
                     {
                        showDuplicatePrompt();
                     }
                     else
                     {
                        certServer = _CertSyncServerLib.CreateLdapCertificateServer(LdapViewServerName, LdapViewServerUrl, LdapViewServerQuery, LdapViewServerPort, LdapViewServerAuth, LdapViewServerCxn);
                        _CertSyncServerLib.AddLdapCertificateServer(certServer);
                        UpdateLdapServerList(_CertSyncServerLib.getLdapCertificateServers());
                     }
                  }
               }
               this.OnPropertyChanged("LdapServers");
               break;
            default:
               break;
         }
         // Pushes the server library's state to the device database and commits it.
         SyncServers();
      }

      /// <summary>
      /// Add/edit is blocked while a connection test runs, or while the name and URL are
      /// incomplete.
      /// </summary>
      internal bool AddOrEditServerCommandCanExecute()
      {

         return !this.TestingServerConnection && CertServerAddOKButtonEnabled;
      }

      /// <summary>
      /// Blocks in a modal progress dialog whose Loaded handler starts DoSyncServers. The method
      /// returns once the dialog closes.
      /// </summary>
      private void SyncServers()
      {
         CertSyncProgressViewModel progressViewModel = new CertSyncProgressViewModel();
         progressViewModel.SyncContent = CertSync.Resources.Language.ServersTitle;

         ProgressDialog progressDialog = new ProgressDialog(progressViewModel);
         progressDialog.Owner = System.Windows.Application.Current.MainWindow;

         progressDialog.Loaded += new RoutedEventHandler((object sender, RoutedEventArgs eventArgrs) =>
         {
            DoSyncServers(progressViewModel);
         });

         progressDialog.ShowDialog();
         progressDialog = null;
      }

      /// <summary>
      /// Runs the full server-to-device sync. All records are read and passed to
      /// SynchronizeServers, which returns ISyncAction items. Each action becomes an add, delete or
      /// update on the device database, followed by its success or failure callback. Cleanup,
      /// CommitServers and Finish come last.
      /// </summary>
      private void DoSyncServers(CertSyncProgressViewModel progressViewModel)
      {
         _deviceDbCommands = new Dictionary<string, CommandBase>();

         _deviceDbCommands.Add(CertSyncConstants.CertOptionsDatabaseName,
            new CommandBase(
               delegate(object p)
               {
                  DatabaseOperationContext opCtx = p as DatabaseOperationContext;
                  if (opCtx == null)
                     return;

                  IDatabaseService dbSvc = opCtx.DbServiceAccessMgr.AcquireDeviceDbService();
                  opCtx.DbAccess.Initialize(dbSvc, opCtx.DbInfo.Handle);

                  int recordCount = -1;
                  if (opCtx.DbAccess.ReadRecords(false))
                  {
                     recordCount = opCtx.DbAccess.GetRecordCount(true);
                  }

                  IDatabaseRecord[] databaseRecords = new IDatabaseRecord[recordCount];
                  for (int i = 0; i < recordCount; ++i)
                  {
                     DeviceDbRecordAccess recAccess = opCtx.DbAccess.GetRecordAccessByIndex(i);
                     databaseRecords[i] = recAccess.Record;
                  }

                  // call SynchronizeServers() and process  ISyncActions
                  ArrayList syncActions = _CertSyncServerLib.SynchronizeServers(databaseRecords, databaseRecords.Length);

                  LogService.Logger.Info("Completed sync with API");

                  
                  string uid;
                  IDatabaseRecord databaseRecord;
                  SyncActionType actionType;
                  Handle databaseRecordHandle;
                  UniqueId databaseRecordUid;

                 
                  int index;
                  DeviceDbRecordAccess db;
                  // Each action is handled on its own, so one that throws only stops itself and
                  // the loop goes on with the next.
                  foreach (ISyncAction syncAction in syncActions)
                  {
                     try
                     {
                        uid = syncAction.getDatabaseId();
                        databaseRecord = syncAction.GetDatabaseRecord();

                        // An action with no id or no record is skipped with no callback.
                        if ((uid == null) || (databaseRecord == null))
                        {
                           continue;
                        }

                        databaseRecordHandle = databaseRecord.Handle;
                        // The action type comes back as a raw value and is cast to SyncActionType.
                        // A value other than Add, Del or Update changes nothing but still gets the
                        // success callback.
                        actionType = (SyncActionType)syncAction.GetActionType();
                        databaseRecordUid = databaseRecord.Uid;

                        switch (actionType)
                        {
                           case SyncActionType.Add:
                              dbSvc.AddDatabaseRecord(opCtx.DbInfo.Handle, databaseRecord);
                              break;
                           case SyncActionType.Del:
                              // The records are read again before each delete so that the count
                              // and indexes include records added or removed by earlier actions.
                              // If the read fails, the previous count is kept.
                              if (opCtx.DbAccess.ReadRecords(false))
                              {
                                 recordCount = opCtx.DbAccess.GetRecordCount(true);
                              }

                              for (index = 0; index < recordCount; ++index)
                              {
                                 db = opCtx.DbAccess.GetRecordAccessByIndex(index);
                                 // Matching is by the Uid's long value, and every record that
                                 // matches is deleted, not just the first one found.
                                 if (db.Record.Uid.GetValueAsLong() == databaseRecordUid.GetValueAsLong())
                                 {
                                    dbSvc.DeleteDatabaseRecord(opCtx.DbInfo.Handle, db.Record.Handle);
                                 }
                              }

                              break;
                           case SyncActionType.Update:
                              // The update uses a fresh GetDatabaseRecord call rather than the
                              // record held in databaseRecord.
                              dbSvc.UpdateDatabaseRecord(opCtx.DbInfo.Handle, syncAction.GetDatabaseRecord());
                              break;
                        }


                        // Here we have to call SyncActionCertificateCallBackSuccess()
                        syncAction.SyncActionCertificateCallbackSuccess();
                     }
                     catch (Exception e)
                     {
                        // The failure callback runs and the progress display is finished, but the
                        // remaining actions are still processed.
                        syncAction.SyncActionCertificateCallbackFailure();
                        progressViewModel.Finish();
                        LogService.Logger.InfoFormat("Could perform database operation device. [{0}]", e.Message);
                     }
                  }

                  // Now call CleanSyncAction() to release the synchronizer. IT can be done on a background thread
                  try
                  {
                     // The break makes CleanSyncAction run on the first action only. An empty
                     // action list never calls it.
                     foreach (ISyncAction syncAction in syncActions)
                     {
                        syncAction.CleanSyncAction();
                        break;
                     }
                     LogService.Logger.Info("Completed syncAction cleanup");
                  }
                  catch (Exception e)
                  {
                     LogService.Logger.InfoFormat("Could not clean a SyncAction. [{0}]", e.Message);
                     progressViewModel.Finish();
                  }

                  // Call store commit
                  _CertSyncServerLib.CommitServers();
                  LogService.Logger.Info("Completed committing changes");

                  // Finish is called here in every case, even if an earlier failure has already
                  // called it.
                  progressViewModel.Finish();
                  LogService.Logger.Info("Completed closing progress dialog");

               }
               )
               );

         _model.DeviceDatabaseOperation(_deviceDbCommands, null);
      }

      /// <summary>
      /// Case-insensitive name match against the list. Entries with empty names are ignored, and a
      /// null or empty candidate or a null list gives false. For example, "ocsp1" against an entry
      /// "OCSP1" gives true.
      /// </summary>
      private bool checkForDuplicateServerName(string serverName, ObservableCollection<CertServer> certServers)
      {
         bool returnValue = false;
         if (!string.IsNullOrEmpty(serverName) && certServers != null)
         {
            foreach (CertServer server in certServers)
            {
               if (!string.IsNullOrEmpty(server.Name))
               {
                  if (string.Compare(server.Name, serverName, true) == 0)
                  {
                     returnValue = true;
                     break;
                  }
               }
            }
         }
         return returnValue;
      }

      /// <summary>
      /// Modal error prompt owned by the main window. It changes no state.
      /// </summary>
      private void showDuplicatePrompt()
      {
         DesktopMessageBoxViewModel vm = new DesktopMessageBoxViewModel();
         DesktopDialogWindow dialog = new DesktopDialogWindow(vm);
         vm.MessageText = CertSync.Resources.Language.DuplicateServerNameMsg;
         vm.ExplanationText = CertSync.Resources.Language.DuplicateServerNameExplain;
         vm.Image = "/CalneVio.Common;component/Resources/error.png";
         dialog.Owner = System.Windows.Application.Current.MainWindow;
         LogService.Logger.DebugFormat("Showing user the duplicate server name prompt.");
         dialog.ShowModalWindow();

      }

      /// <summary>
      /// Builds a temporary server from the window fields and calls TestConnection on it. The
      /// server is never added to the library. An exception from TestConnection is logged and gives
      /// false, while exceptions from the Create calls are not caught here and reach the task's
      /// ExceptionDelegate. GenericServer leaves certServer null, which gives false.
      /// </summary>
      private bool ConnectionTest(ServerType serverType)
      {
         bool value = false;
         CertServer certServer = null;
         switch (serverType)
         {
            case ServerType.CrlServer:
               certServer = _CertSyncServerLib.CreateCrlCertificateServer(CrlViewServerName, CrlViewServerUrl);
               break;
            case ServerType.OcspServer:
               certServer = _CertSyncServerLib.CreateOcspCertificateServer(OcspViewServerName, OcspViewServerUrl);
               break;
            case ServerType.LdapServer:
               certServer = _CertSyncServerLib.CreateLdapCertificateServer(LdapViewServerName, LdapViewServerUrl, LdapViewServerQuery, LdapViewServerPort, LdapViewServerAuth, LdapViewServerCxn);
               break;
         }
         if (certServer != null)
         {
            try
            {
               value = certServer.TestConnection();
            }
            catch (Exception exception)
            {
               LogService.Logger.DebugFormat("failed to test the server", exception);
            }

         }
         return value;
      }

      /// <summary>
      /// Deletes only when the dialog returns true and the user chose Yes. Every selected server of
      /// the type is deleted, but the try wraps the whole loop, so one failure skips the rest. The
      /// list is then refreshed, and SyncServers runs after any confirmed Yes, even when nothing
      /// was selected.
      /// </summary>
      private void ConfirmServerDelete(ServerType serverType)
      {
         DesktopMessageBoxViewModel vm = new DesktopMessageBoxViewModel(MessageBoxButton.YesNo);
         DesktopDialogWindow dialog = new DesktopDialogWindow(vm);

         vm.MessageText = CertSync.Resources.Language.ConfirmDelete;
         vm.ExplanationText = CertSync.Resources.Language.DeleteSelectedServer;
         vm.Image = "/CalneVio.CertSync;component/Resources/warning.png";
         bool? dialogResult = dialog.ShowModalWindow();
         if (dialogResult.HasValue && dialogResult.Value)
         {
            if (vm.Result == MessageBoxResult.Yes)
            {
               switch (serverType)
               {
                  case ServerType.CrlServer:
                     if (_CertSyncServerLib != null
                         && CurrentSelectedCrlServer != null)
                     {
                        try
                        {
                           foreach (CertServer crlServer in SelectedCrlServers)
                           {
                              _CertSyncServerLib.deleteCrlCertificateServer(crlServer.Uid);
                           }
                        }
                        catch (Exception exception)
                        {
                           LogService.Logger.ErrorFormat("Could not delete CRL server: ", exception);
                        }
                        UpdateCrlServerList(_CertSyncServerLib.getCrlCertificateServers());
                     }
                     break;
                  case ServerType.OcspServer:
                     if (_CertSyncServerLib != null
                          && CurrentSelectedOcspServer != null)
                     {
                        try
                        {
                           foreach (CertServer ocspServer in SelectedOcspServers)
                           {
                              _CertSyncServerLib.deleteOcspCertificateServer(ocspServer.Uid);
                           }
                        }
                        catch (Exception exception)
                        {
                           LogService.Logger.ErrorFormat("Could not delete Ocsp server: ", exception);
                        }
                        UpdateOcspServerList(_CertSyncServerLib.getOcspCertificateServers());
                     }
                     break;
                  case ServerType.LdapServer:
                     if (_CertSyncServerLib != null
                         && CurrentSelectedLdapServer != null)
                     {
                        try
                        {
                           foreach (CertServer ldapServer in SelectedLdapServer)
                           {
                              _CertSyncServerLib.deleteLdapCertificateServer(ldapServer.Uid);
                           }
                        }
                        catch (Exception exception)
                        {
                           LogService.Logger.ErrorFormat("Could not delete LDAP server: ", exception);
                        }
                        UpdateLdapServerList(_CertSyncServerLib.getLdapCertificateServers());
                     }
                     break;
                  default:
                     break;
               }
               SyncServers();
            }
         }
      }

      /// <summary>
      /// Retrieve the desktop configuration information for the selected device pin number and establish
      /// our CertSync settings.  This method also constructs a CertSyncLib.
      /// </summary>
      internal static void SetupConfiguration()
      {
         // Without a current device, the preference library and filter bits keep whatever they
         // held before.
         if (CertSyncModel.CurrentDevice == null)
         {
            return;
         }

         // The shared CertSyncLib is initialized on every call. A null result is only logged, and
         // setup continues.
         Model.CertSyncModel.InitializeCertSyncLib();

         if (CertSyncModel.CertSyncLib == null)
         {
            LogService.Logger.Error("CertSyncLib has not been initialized correctly!");
         }

         if (_certSyncPrefLib == null)
         {
            _certSyncPrefLib = new ICertSyncPreferenceLib();
            // The device PIN is logged in hexadecimal.
            LogService.Logger.DebugFormat("ICertSyncPreferenceLib initialized with device: {0}", CertSyncModel.CurrentDevice.PIN.ToString("X"));
         }
         else
         {
            _certSyncPrefLib.UpdateInternalLibPointer();     // Because this is no longer re-initialized when a new device is connected...
            LogService.Logger.Error("ICertSyncPreferenceLib pointer updated.");
         }

         try
         {
            LogService.Logger.Debug("updating CertUsageFiltersTypes");
            // Both filter sets are stored as integers in the library and cast to their flag enums.
            // A failure in either read is logged, and the bits not yet read keep their earlier
            // values.
            _certificateUsageFiltersBit = (Model.CertUsageFiltersTypes)_certSyncPrefLib.getCertificateUsageFilters();
            LogService.Logger.Debug("updating CertTabFiltersTypes");
            _certTabFiltersTypesBit = (Model.CertTabFiltersTypes)_certSyncPrefLib.getCertificateTabFilters();
         }
         catch (Exception exception)
         {
            LogService.Logger.ErrorFormat("Could not obtain CertUsageFiltersTypes. {0} ", exception);
         }
      }

      /// <summary>
      /// Drops both libraries and stops the CRL timer. Resetting _isCRLTimerStarted lets
      /// StartCRLTimer build a new timer for the next device. A running update task is not stopped;
      /// only the reference is cleared.
      /// </summary>
      internal static void CleanUp()
      {
         LogService.Logger.Debug("Begin CertSyncPrefLib CleanUp");
         if (_certSyncPrefLib != null)
         {
            _certSyncPrefLib = null;
         }
         if (_CertSyncServerLib != null)
         {
            _CertSyncServerLib = null;
         }

         if (_crlSyncTimer != null)
         {
            _crlSyncTimer.Stop();
            _crlSyncTimer = null;
            _isCRLTimerStarted = false;
         }

         if (_crlUpdateTimerTask != null)
         {
            _crlUpdateTimerTask = null;
         }
      }

      /// <summary>
      /// Creates the server library once, and again after each CleanUp, but only when a device is
      /// current. It initializes CertSyncLib first and only logs if that fails.
      /// </summary>
      public static void IntitializeServerLib()
      {
         if (CertSyncModel.CurrentDevice == null)
         {
            return;
         }

         if (_CertSyncServerLib == null)
         {
            Model.CertSyncModel.InitializeCertSyncLib();

            if (CertSyncModel.CertSyncLib == null)
            {
               LogService.Logger.Error("CertSyncLib has not been initialized correctly!");
            }

            _CertSyncServerLib = new ICertSyncServerLib();
         }
      }
      /// <summary>
      /// Loads servers from the default server location as well as loading both CRL and OCSP Servers.
      /// </summary>
      private void LoadServers()
      {
         if (CertSyncModel.CurrentDevice == null)
         {
            return;
         }

         IntitializeServerLib();
         UpdateDeviceDatabase();

         _crlServerMode = (ServerMode)_CertSyncServerLib.getCrlMode();
         _ocspServerMode = (ServerMode)_CertSyncServerLib.getOcspMode();
      }

      /// <summary>
      /// Sets or clears the target bits in the shared mask, then writes the whole mask to the
      /// preference library at once. For example, source 011 with target 010 and value false gives
      /// 001.
      /// </summary>
      private void SetUsageFilters(ref Model.CertUsageFiltersTypes source, Model.CertUsageFiltersTypes target, bool value)
      {
         if (value == true)
         {
            source |= target;
         }
         else
         {
            source &= ~target;
         }
         _certSyncPrefLib.setCertificateUsageFilters((int)source);
      }

      /// <summary>
      /// Same as SetUsageFilters, but for the tab mask and the tab setter.
      /// </summary>
      private void SetTabFilters(ref Model.CertTabFiltersTypes source, Model.CertTabFiltersTypes target, bool value)
      {
         if (value == true)
         {
            source |= target;
         }
         else
         {
            source &= ~target;
         }
         _certSyncPrefLib.setCertificateTabFilters((int)source);
      }

      /// <summary>
      /// True only when every target bit is set. For example, source 100 with target 110 gives
      /// false.
      /// </summary>
      private bool CompareUsageFilters(Model.CertUsageFiltersTypes source, Model.CertUsageFiltersTypes target)
      {
         return (source & target) == target;
      }

      internal static bool CompareTabFilters(Model.CertTabFiltersTypes source, Model.CertTabFiltersTypes target)
      {
         return (source & target) == target;
      }

      /// <summary>
      /// Refills the existing collection instead of replacing it, so bindings keep the same
      /// instance. IsCrlServerSpecified is raised too because it depends on the CRL count.
      /// </summary>
      private void UpdateCrlServerList(CertServer[] servers)
      {
         CrlServers.Clear();
         for (int i = 0; i < servers.Length; ++i)
         {
            CrlServers.Add(servers[i]);
         }
         this.OnPropertyChanged("CrlServers");
         this.OnPropertyChanged("IsCrlServerSpecified");
      }

      private void UpdateOcspServerList(CertServer[] servers)
      {
         OcspServers.Clear();
         for (int i = 0; i < servers.Length; ++i)
         {
            OcspServers.Add(servers[i]);
         }
         this.OnPropertyChanged("OcspServers");
      }

      private void UpdateLdapServerList(CertServer[] servers)
      {
         LdapServers.Clear();
         for (int i = 0; i < servers.Length; ++i)
         {
            LdapServers.Add(servers[i]);
         }
         this.OnPropertyChanged("LdapServers");
      }

      // UI Properties 
      /// <summary>
      /// Gets a value indicating whether show personal certificates
      /// </summary>
      public static bool ShowPersonalCertificates
      {
         get
         {
            // True while the FilterOtherTabs bit is clear, the same test the instance property
            // below uses.
            return !CompareTabFilters(_certTabFiltersTypesBit, Model.CertTabFiltersTypes.FilterOtherTabs);
         }
      }

      public bool ShowPersonalCertificatesOnly
      {
         get
         {
            return !CompareTabFilters(_certTabFiltersTypesBit, Model.CertTabFiltersTypes.FilterOtherTabs);
         }

         // Two immediate library writes: FilterPersonalTab follows value, and FilterOtherTabs gets
         // the opposite. For example, true sets the personal bit and clears the other-tabs bit, so
         // the getter then returns true.
         set
         {
            SetTabFilters(ref _certTabFiltersTypesBit, Model.CertTabFiltersTypes.FilterPersonalTab, value);
            SetTabFilters(ref _certTabFiltersTypesBit, Model.CertTabFiltersTypes.FilterOtherTabs, !value);
            this.OnPropertyChanged("ShowPersonalCertificatesOnly");
         }
      }

      public bool ShowEmailCertificates
      {
         get
         {
            return CompareUsageFilters(_certificateUsageFiltersBit, Model.CertUsageFiltersTypes.FilterSecureEmail);
         }
         // Written to the preference library at once, not queued for OK.
         set
         {
            SetUsageFilters(ref _certificateUsageFiltersBit, Model.CertUsageFiltersTypes.FilterSecureEmail, value);
            this.OnPropertyChanged("ShowEmailCertificates");
         }
      }
      public bool ShowAuthCertificates
      {
         get
         {
            return CompareUsageFilters(_certificateUsageFiltersBit, Model.CertUsageFiltersTypes.FilterClientAuth);
         }
         set
         {
            SetUsageFilters(ref _certificateUsageFiltersBit, Model.CertUsageFiltersTypes.FilterClientAuth, value);
            this.OnPropertyChanged("ShowAuthCertificates");
         }
      }
      public bool ShowOtherCertificates
      {
         get
         {
            return CompareUsageFilters(_certificateUsageFiltersBit, Model.CertUsageFiltersTypes.FilterOther);
         }
         set
         {
            SetUsageFilters(ref _certificateUsageFiltersBit, Model.CertUsageFiltersTypes.FilterOther, value);
            this.OnPropertyChanged("ShowOtherCertificates");
         }
      }

      /// <summary>
      /// Maps "Low", "Medium" and "High" to their resource labels. Any other string gets the Low
      /// label. It is used for both signing and decryption levels.
      /// </summary>
      public string GetLocalizedSigningKeys(string securityLevel)
      {
         switch (securityLevel)
         {
            case "Low":
               return CertSync.Resources.Language.SecurityLevelLow;
            case "Medium":
               return CertSync.Resources.Language.SecurityLevelMedium;
            case "High":
               return CertSync.Resources.Language.SecurityLevelHigh;
            default:
               return CertSync.Resources.Language.SecurityLevelLow;

         }
      }
      public string DefaultForSigningKeys
      {
         get
         {
            // The stored integer is cast to SecurityLevel, and its name is turned into the
            // localized label. A level with some other name shows as the Low label.
            if (_certSyncPrefLib != null)
            {
               string securityLevel = ((SecurityLevel)_certSyncPrefLib.getDefaultSigningSecurityLevel()).ToString();
               return GetLocalizedSigningKeys(securityLevel);
            }
            return null;
         }
         set
         {
            if (_certSyncPrefLib != null)
            {
               // The value is a localized label from SecurityLevels: its SecurityLevel name is the one that shows as it.
               _certSyncPrefLib.setDefaultSigningSecurityLevel((int)Enum.Parse(typeof(SecurityLevel), Enum.GetNames(typeof(SecurityLevel)).First(name => GetLocalizedSigningKeys(name) == value)));
            }
            this.OnPropertyChanged("DefaultForSigningKeys");
         }
      }
      public string DefaultForDecryptiongKeys
      {
         get
         {
            if (_certSyncPrefLib != null)
            {
               // Same mapping as the signing getter, but using the encryption level stored in the
               // library.
               string securityLevel = ((SecurityLevel)_certSyncPrefLib.getDefaultEncryptionSecurityLevel()).ToString();
               return GetLocalizedSigningKeys(securityLevel);

            }
            return null;
         }
         set
         {
            if (_certSyncPrefLib != null)
            {
               _certSyncPrefLib.setDefaultEncryptionSecurityLevel((int)Enum.Parse(typeof(SecurityLevel), Enum.GetNames(typeof(SecurityLevel)).First(name => GetLocalizedSigningKeys(name) == value)));
            }
            this.OnPropertyChanged("DefaultForDecryptiongKeys");
         }
      }

      /// <summary>
      /// Labels in the order Low, Medium, High. These are the strings the two level setters can map
      /// back.
      /// </summary>
      public IEnumerable<string> SecurityLevels
      {
         get
         {
            yield return CertSync.Resources.Language.SecurityLevelLow;
            yield return CertSync.Resources.Language.SecurityLevelMedium;
            yield return CertSync.Resources.Language.SecurityLevelHigh;
         }
      }

      /// <summary>
      /// Yields the values 1 through 24.
      /// </summary>
      public IEnumerable<int> DefaultSyncFrequency
      {
         get
         {
            for (int i = 1; i < 25; ++i)
               yield return i;
         }
      }

      /// <summary>
      /// Two labels in this order: anonymous, then simple.
      /// </summary>
      public IEnumerable<string> AuthnticationTypes
      {
         get
         {
            yield return CertSync.Resources.Language.AuthAnonymous;
            yield return CertSync.Resources.Language.AuthSimple;
         }
      }

      public IEnumerable<string> ConnectionTypes
      {
         get
         {
            yield return CertSync.Resources.Language.ConnectionDefault;
            yield return CertSync.Resources.Language.ConnectionSsl;
         }
      }

      /// <summary>
      /// An interval of -1 means auto-sync is off, and any other value means on. Setting true
      /// stores 0 and setting false stores -1. Without a preference library the getter sees -1 and
      /// the setter writes nothing.
      /// </summary>
      public bool AutoSyncCertSync
      {
         get
         {
            if (AutoSyncCertSyncFrequency == -1)
               return false;
            return true;
         }
         set
         {
            if (_certSyncPrefLib != null)
            {
               if (value) AutoSyncCertSyncFrequency = 0;
               else AutoSyncCertSyncFrequency = -1;
            }
            this.OnPropertyChanged("AutoSyncCertSync");
            this.OnPropertyChanged("HoursSyncCheckBoxIsChecked");
         }
      }

      /// <summary>
      /// Checked only for intervals other than -1 and 0. Setting true stores 4, and setting false
      /// stores 0, which leaves auto-sync on. For example, going from interval 4 to unchecked gives
      /// 0, so AutoSyncCertSync stays true.
      /// </summary>
      public bool HoursSyncCheckBoxIsChecked
      {
         get
         {
            if ((AutoSyncCertSyncFrequency == -1) || (AutoSyncCertSyncFrequency == 0))
            {
               return false;
            }
            return true;
         }
         set
         {
            if (_certSyncPrefLib != null)
            {
               if (value) AutoSyncCertSyncFrequency = 4;
               else AutoSyncCertSyncFrequency = 0;
            }
            this.OnPropertyChanged("HoursSyncCheckBoxIsChecked");
         }
      }

      /// <summary>
      /// Writes to the preference library at once. It reads -1 when there is no preference library.
      /// </summary>
      public int AutoSyncCertSyncFrequency
      {
         get
         {
            if (_certSyncPrefLib == null)
               return -1;
            return _certSyncPrefLib.getAutoSyncOnDeviceConnectionInterval();
         }
         set
         {
            if (_certSyncPrefLib != null)
               _certSyncPrefLib.setAutoSyncOnDeviceConnectionInterval(value);
            this.OnPropertyChanged("AutoSyncCertSyncFrequency");

         }
      }

      /// <summary>
      /// Static copy of the getter for callers that have no instance.
      /// </summary>
      internal static int GetAutoSyncCertSyncFrequency
      {
         get
         {
            if (_certSyncPrefLib == null)
               return -1;
            return _certSyncPrefLib.getAutoSyncOnDeviceConnectionInterval();

         }
      }

      internal static Boolean IsInitializeRandomNumberGeneration
      {
         get
         {
            if (_certSyncPrefLib == null)
            {
               return false;
            }
            // The library pointer is refreshed before each read of the seeding setting.
            _certSyncPrefLib.UpdateInternalLibPointer();
            return _certSyncPrefLib.getSeedRngOnDeviceConnection();
         }
      }

      public bool InitializeRandomNumberGeneration
      {
         get
         {
            if (_certSyncPrefLib == null)
            {
               return false;
            }
            _certSyncPrefLib.UpdateInternalLibPointer();
            return _certSyncPrefLib.getSeedRngOnDeviceConnection();
         }
         set
         {
            if (_certSyncPrefLib != null)
            {
               _certSyncPrefLib.setSeedRngOnDeviceConnection(value);
            }

            this.OnPropertyChanged("InitializeRandomNumberGeneration");
         }
      }

      /// <summary>
      /// Reflects the application flag. The constructor uses it to decide whether seeding may stay
      /// off.
      /// </summary>
      public bool DisableRNGChecbox
      {
         get
         {
            return CertSyncApplication.AllowDisablingRNG;
         }
      }

      public ObservableCollection<CertServer> CrlServers { get; set; }

      public ObservableCollection<CertServer> OcspServers { get; set; }

      public ObservableCollection<CertServer> LdapServers { get; set; }




      /// <summary>
      /// The getter is true if either the extension or the specified mode is on. Setting it runs
      /// both inner setters, which each queue a write, then changes ModeEnabled and queues a third.
      /// For example, setting true queues three setCrlMode calls, and on OK all three write the
      /// final mask, ModeEnabled included, because they read the field when they run.
      /// </summary>
      public bool UseCrlServer
      {
         get { return UseCrlServerExt || UseCrlServerSpecified; }
         set
         {
            if (value)
            {
               UseCrlServerExt = true;
               UseCrlServerSpecified = true;
               _crlServerMode |= ServerMode.ModeEnabled;
            }
            else
            {
               UseCrlServerExt = false;
               UseCrlServerSpecified = false;
               _crlServerMode &= ~(ServerMode.ModeEnabled);
            }
            if (_CertSyncServerLib != null)
            {
               _persistedAPIValue.Add(
                  new OptionsTask(
                     delegate
                     {
                        _CertSyncServerLib.setCrlMode((int)_crlServerMode);
                     }
                  )
               );
            }
            this.OnPropertyChanged("UseCrlServer");
         }
      }

      /// <summary>
      /// Reports false whenever there is no server library, whatever the mode bits hold.
      /// </summary>
      public bool UseCrlServerExt
      {
         get
         {
            if (_CertSyncServerLib == null)
            {
               return false;
            }

            return ((_crlServerMode & ServerMode.ModeCertExtensions) == ServerMode.ModeCertExtensions);
         }

         set
         {
            if (value)
            {
               _crlServerMode |= ServerMode.ModeCertExtensions;
            }
            else
            {
               _crlServerMode &= ~(ServerMode.ModeCertExtensions);
            }
            if (_CertSyncServerLib != null)
            {
               _persistedAPIValue.Add(
                  new OptionsTask(
                     delegate
                     {
                        _CertSyncServerLib.setCrlMode((int)_crlServerMode);
                     }
                  )
               );
            }
            this.OnPropertyChanged("UseCrlServerExt");
            this.OnPropertyChanged("UseCrlServer");
         }
      }

      /// <summary>
      /// Tests ModeSpecified in the mode stored by the library, comparing as uint, rather than in
      /// an instance's working copy. The static timer path depends on it.
      /// </summary>
      private static bool IsUseCrlServerSpecifiedChecked
      {
         get
         {
            if (_CertSyncServerLib == null)
            {
               return false;
            }

            return ((_CertSyncServerLib.getCrlMode() & (uint)ServerMode.ModeSpecified) == (uint)ServerMode.ModeSpecified) ? true : false;
         }
      }

      /// <summary>
      /// Also raises IsCrlServerSelected and IsCrlServerSpecified, which both depend on this bit.
      /// </summary>
      public bool UseCrlServerSpecified
      {
         get
         {
            if (_CertSyncServerLib == null)
            {
               return false;
            }

            return ((_crlServerMode & ServerMode.ModeSpecified) == ServerMode.ModeSpecified);
         }

         set
         {
            if (value)
            {
               _crlServerMode |= ServerMode.ModeSpecified;
            }
            else
            {
               _crlServerMode &= ~(ServerMode.ModeSpecified);
            }

            if (_CertSyncServerLib != null)
            {
               _persistedAPIValue.Add(
                  new OptionsTask(
                     ()=>
                     {
                        _CertSyncServerLib.setCrlMode((int)_crlServerMode);
                     }
                  )
               );
            }
            this.OnPropertyChanged("UseCrlServerSpecified");
            this.OnPropertyChanged("IsCrlServerSelected");
            this.OnPropertyChanged("UseCrlServer");
            this.OnPropertyChanged("IsCrlServerSpecified");
         }
      }

      public bool IsCrlServerSpecified
      {
         get
         {
            // The || short-circuits, so the library is only called when ModeSpecified is set. That
            // getter already returns false when the library is missing.
            if (UseCrlServerSpecified == false || _CertSyncServerLib.getCrlCertificateServers().Count() < 1)
            {
               return false;
            }
            return true;
         }
      }

      /// <summary>
      /// Yields the values 0 through 24.
      /// </summary>
      public IEnumerable<int> CrlUpdateHours
      {
         get
         {
            for (int i = 0; i < 25; ++i)
               yield return i;
         }
      }

      /// <summary>
      /// The interval stored in the library, or -1 without a library, which StartCRLTimer treats as
      /// disabled.
      /// </summary>
      private static int CrlTimerUpdateHours
      {
         get
         {
            if (_CertSyncServerLib == null)
            {
               return -1;
            }

            return _CertSyncServerLib.getCrlUpdateInterval();
         }
      }

      /// <summary>
      /// Holds a value picked in this window before OK applies it.
      /// </summary>
      private int? _defaultCrlUpdateHours;

      public int DefaultCrlUpdateHours
      {
         get
         {
            if (_CertSyncServerLib == null)
            {
               return -1;
            }
            // Null here means no value has been picked in this window yet, so the stored library
            // interval is shown. A picked value, -1 included, is shown before OK applies it.
            if (_defaultCrlUpdateHours.HasValue)
            {
               return _defaultCrlUpdateHours.Value;
            }
            return _CertSyncServerLib.getCrlUpdateInterval();
         }

         // The new interval is queued for OK and also remembered so the getter shows it. Without a
         // library neither happens, and the getter returns -1.
         set
         {
            // Update the lib after processing is done.
            if (_CertSyncServerLib != null)
            {
               _persistedAPIValue.Add(
                  new OptionsTask(
                     ()=>
                     {
                        _CertSyncServerLib.setCrlUpdateInterval(value);
                     }
                  )
               );
               _defaultCrlUpdateHours = value;
            }
            this.OnPropertyChanged("DefaultCrlUpdateHours");
         }
      }

      /// <summary>
      /// Enabled for any interval of 0 or more. Setting true picks 4 hours and setting false picks
      /// -1, both through DefaultCrlUpdateHours and so queued until OK.
      /// </summary>
      public bool EnableDefaultCrlUpdateHours
      {
         get
         {
            if (DefaultCrlUpdateHours >= 0)
            {
               return true;
            }
            else
            {
               return false;
            }
         }

         set
         {
            if (value)
            {
               DefaultCrlUpdateHours = 4;
            }
            else
            {
               DefaultCrlUpdateHours = -1;
            }

            this.OnPropertyChanged("EnableDefaultCrlUpdateHours");
         }
      }

      /// <summary>
      /// The getter reads the library, so a queued change shows only after OK has run it.
      /// </summary>
      public bool CRLWarningUpdate
      {
         get
         {
            if (_CertSyncServerLib == null)
            {
               return false;
            }

            return _CertSyncServerLib.getNotifyOnFailedCrlUpdate();
         }

         set
         {
            if (_CertSyncServerLib != null)
            {
               _persistedAPIValue.Add(
                  new OptionsTask(
                     () =>
                     {
                        _CertSyncServerLib.setNotifyOnFailedCrlUpdate(value);
                     }
                  )
               );
            }
            this.OnPropertyChanged("CRLWarningUpdate");
         }

      }

      /// <summary>
      /// Mirrors UseCrlServer, except that ModeEnabled changes before the inner setters run. That
      /// order makes no difference, because every queued write reads _ocspServerMode when it runs.
      /// </summary>
      public bool UseOcspServer
      {
         get { return UseOcspServerExt || UseOcspServerSpecified; }
         set
         {
            if (value)
            {
               _ocspServerMode |= ServerMode.ModeEnabled;
               UseOcspServerExt = true;
               UseOcspServerSpecified = true;
            }
            else
            {
               _ocspServerMode &= ~(ServerMode.ModeEnabled);
               UseOcspServerExt = false;
               UseOcspServerSpecified = false;
            }
            if (_CertSyncServerLib != null)
            {
               _persistedAPIValue.Add(
                  new OptionsTask(
                     () =>
                     {
                        _CertSyncServerLib.setOcspMode((int)_ocspServerMode);
                     }
                  )
               );
            }
            this.OnPropertyChanged("UseOcspServer");
         }
      }

      /// <summary>
      /// Reports false without a server library. The setter queues a write and raises only its own
      /// name.
      /// </summary>
      public bool UseOcspServerExt
      {
         get
         {
            if (_CertSyncServerLib == null)
            {
               return false;
            }
            return ((_ocspServerMode & ServerMode.ModeCertExtensions) == ServerMode.ModeCertExtensions);
         }

         set
         {
            if (value)
            {
               _ocspServerMode |= ServerMode.ModeCertExtensions;
            }
            else
            {
               _ocspServerMode &= ~(ServerMode.ModeCertExtensions);
            }
            if (_CertSyncServerLib != null)
            {
               _persistedAPIValue.Add(
                  new OptionsTask(
                     () =>
                     {
                        _CertSyncServerLib.setOcspMode((int)_ocspServerMode);
                     }
                  )
               );
            }
            this.OnPropertyChanged("UseOcspServerExt");
         }
      }

      /// <summary>
      /// True only when the OCSP specified mode is on and a server is selected.
      /// </summary>
      public bool IsOcspServerSelected
      {
         get { return UseOcspServerSpecified && _ocspServerSelected; }
         set { _ocspServerSelected = value; this.OnPropertyChanged("IsOcspServerSelected"); }
      }

      public bool IsCrlServerSelected
      {
         get { return UseCrlServerSpecified && _crlServerSelected; }
         set { _crlServerSelected = value; this.OnPropertyChanged("IsCrlServerSelected"); }
      }

      /// <summary>
      /// Unlike the CRL and OCSP versions, this ignores the mode bits.
      /// </summary>
      public bool IsLdapServerSelected
      {
         get
         {
            return _ldapServerSelected;
         }
         set
         {
            _ldapServerSelected = value;
            this.OnPropertyChanged("IsLdapServerSelected");
         }
      }

      /// <summary>
      /// Also raises IsOcspServerSelected, which depends on this bit.
      /// </summary>
      public bool UseOcspServerSpecified
      {
         get
         {
            if (_CertSyncServerLib == null)
            {
               return false;
            }
            return ((_ocspServerMode & ServerMode.ModeSpecified) == ServerMode.ModeSpecified);
         }

         set
         {
            if (value)
            {
               _ocspServerMode |= ServerMode.ModeSpecified;
            }
            else
            {
               _ocspServerMode &= ~(ServerMode.ModeSpecified);
            }

            if (_CertSyncServerLib != null)
            {
               _persistedAPIValue.Add(
                  new OptionsTask(
                     () =>
                     {
                        _CertSyncServerLib.setOcspMode((int)_ocspServerMode);
                     }
                  )
               );
            }
            this.OnPropertyChanged("UseOcspServerSpecified");
            this.OnPropertyChanged("IsOcspServerSelected");
         }
      }

      /// <summary>
      /// The getter reads the library directly, so a queued change appears only after OK.
      /// </summary>
      public bool UseContactsinLdapSearch
      {
         get
         {
            if (_CertSyncServerLib == null)
            {
               return false;
            }
            return _CertSyncServerLib.getSearchLdapWithDeviceAddressBook();
         }

         set
         {
            if (_CertSyncServerLib != null)
            {
               _persistedAPIValue.Add(
                  new OptionsTask(
                     () =>
                     {
                        _CertSyncServerLib.setSearchLdapWithDeviceAddressBook(value);
                     }
                  )
               );
            }
            this.OnPropertyChanged("UseContactsinLdapSearch");
         }
      }

      /// <summary>
      /// Has no change notification of its own. The text-changed commands raise the change by hand
      /// after setting it.
      /// </summary>
      public bool CertServerAddOKButtonEnabled { get; set; }
      
      /// <summary>
      /// The options tab is collapsed when the model reports the loader as unsupported.
      /// </summary>
      public Visibility EnableCertSyncOption
      {
         get
         {
            // only show the CertSync options tab if it is supported
            if (!CertSyncModel.IsLoaderSupported)
            {
               return Visibility.Collapsed;
            }
        
            return Visibility.Visible;
         }
      }

      /// <summary>
      /// Static lock taken by StartCRLTimer around the second flag check and the timer setup. It is
      /// set up with the type, before any call can use it.
      /// </summary>
      private static object _timerLock = new object();
   }
}
