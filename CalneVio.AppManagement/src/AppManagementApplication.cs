namespace CalneVio.AppManagement
{
    using System;
    using CalneVio.Common;
    using Microsoft.Practices.Composite.Modularity;
    using Microsoft.Practices.Composite.Presentation.Commands;
    using Microsoft.Practices.Composite.Regions;
    using Microsoft.Practices.Unity;
    using System.Windows;
    using CalneVio.AppManagement.ViewModel;
    using CalneVio.Services.PolicyManager;
    using CalneVio.Common.Policy;
    using CalneVio.Common.ViewModel;
    using CalneVio.Common.Constants;
    using System.ComponentModel;
    using Microsoft.Practices.Composite.Events;
    using CalneVio.Services.Logging;
    using log4net;

    [Module(ModuleName = "CalneVio.AppManagement")]
    [ModuleDependency("CalneVio.Services.PolicyManager")]
    [ModuleDependency("CalneVio.Services.DeviceManager")]
    public class AppManagementApplication : ApplicationBase
    {
        /// <summary>
        /// The command is used for listen the policy changed
        /// </summary>
        private DelegateCommand<PolicySet> _policyChangedCommand;
        /// <summary>
        /// The policy manager
        /// </summary>
        private IPolicyManager _policyManager;

        /// <summary>
        /// Runs once when the module is created. The order matters: Resolver must be set before the
        /// PolicyManager getter is used, and NavigationCommand must exist before any enable or
        /// disable step touches it.
        /// </summary>
        public AppManagementApplication(IRegionManager regionManager, IUnityContainer unityContainer)
            : base(regionManager, unityContainer)
        {
            //Resovler
            Resolver = unityContainer;
            //Disable
            IsApplicationEnabled = false;
            //Load resource
            LoadResourceDictionary();
            //Load application
            LoadApplication();
            //Policy command
            _policyChangedCommand = new DelegateCommand<PolicySet>(PolicyChangedHandler);

            // Registered before the initial check so that a policy change arriving from now on is
            // also handled, not only the current set.
            PolicyCommands.PolicyChangedCommand.RegisterCommand(_policyChangedCommand);

            //Check policy
            IPolicySet policySet = PolicyManager.GetPolicySet();
            // Applies the policy in force at startup. A set that is not a PolicySet is ignored by
            // the handler, which leaves the page as LoadApplication left it.
            PolicyChangedHandler(policySet);
        }

        /// <summary>
        /// Gets the policy manager.
        /// </summary>
        /// <value>The policy manager.</value>
        private IPolicyManager PolicyManager
        {
            get
            {
                if (_policyManager == null)
                {
                    // Resolved lazily from the static Resolver on first use, then cached for the
                    // life of the module.
                    _policyManager = Resolver.Resolve<IPolicyManager>();
                }
                return _policyManager;
            }
        }

        /// <summary>
        /// Gets or sets the resolver.
        /// </summary>
        /// <value>The resolver.</value>
        public static IUnityContainer Resolver { get; set; }

        /// <summary>
        /// Gets or sets the main view model.
        /// </summary>
        /// <value>The main view model.</value>
        public static MainViewModel MainViewModel { get; set; }

        /// <summary>
        /// Load the application resource dictionary
        /// </summary>
        private void LoadResourceDictionary()
        {
            ResourceDictionary dict = new ResourceDictionary();
            dict.Source = new Uri(@"pack://application:,,,/CalneVio.AppManagement;Component/ApplicationResources.xaml");
            Application.Current.Resources.MergedDictionaries.Add(dict);
        }

        #region Load, Enable, Disable
        /// <summary>
        /// Gets or sets a value indicating whether this application is enabled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is application enabled; otherwise, <c>false</c>.
        /// </value>
        bool IsApplicationEnabled { get; set; }
        /// <summary>
        /// The value that indicate the app is whether allow to load applications or not
        /// </summary>
        bool? CanShowLoader { get; set; }
        /// <summary>
        /// Gets or sets the navigation command.
        /// </summary>
        /// <value>The navigation command.</value>
        MainNavigationCommand NavigationCommand { get; set; }

        /// <summary>
        /// Loads the application.
        /// </summary>
        private void LoadApplication()
        {
            // MainViewModel is static, so a second module instance reuses it. In that case no
            // handler is attached and NavigationCommand stays null on the new instance.
            if (MainViewModel == null)
            {
                MainViewModel = new MainViewModel();
                MainViewModel.PropertyChanged += new PropertyChangedEventHandler(OnModelPropertyChanged);
                NavigationCommand = new MainNavigationCommand(new CommandViewModel(Resources.Language.ApplicationName, new CommandBase((p) => { ShowAppManagementView(MainViewModel); }), @"/CalneVio.AppManagement;Component/Resources/app_management.png"), MainNavigationGroup.Apps, 20);
            }
            EnableApplication();
        }

        /// <summary>
        /// Enable application
        /// </summary>
        private void EnableApplication()
        {
            // A null CanShowLoader means no policy value has been read yet, and that counts as
            // allowed. The IsApplicationEnabled check stops the navigation item from being added
            // twice.
            if ((!IsApplicationEnabled) && (!CanShowLoader.HasValue || CanShowLoader.Value))
            {
                IsApplicationEnabled = true;
                MainWindowViewModel viewModel = UnityContainer.Resolve<MainWindowViewModel>();
                viewModel.AddNavigationItem(this.NavigationCommand);
            }
        }

        /// <summary>
        /// Disable application
        /// </summary>
        private void DisableApplication()
        {
            // Returns early when already disabled, so repeated disable calls never remove the item
            // twice.
            if (!IsApplicationEnabled)
            {
                return;
            }

            IsApplicationEnabled = false;
            MainWindowViewModel viewModel = UnityContainer.Resolve<MainWindowViewModel>();
            // If the user is on this page when it is disabled, the summary screen is shown first,
            // so the main window is not left showing removed content.
            if (this.NavigationCommand.Equals(viewModel.CurrentNavigationItem))
            {
                viewModel.ShowSummaryScreen();
            }
            viewModel.RemoveNavigationItem(this.NavigationCommand);
        }

        /// <summary>
        /// Called when [model property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the device support flag drives enable and disable here; other property changes
            // are ignored.
            if (e.PropertyName != "IsDeviceSupported")
            {
                return;
            }

            if (!MainViewModel.IsDeviceSupported)
            {
                DisableApplication();
                return;
            }

            // EnableApplication still honours the policy, so support returning does not override a
            // policy that forbids the page.
            EnableApplication();
        }

        /// <summary>
        /// Shows the app management view.
        /// </summary>
        private void ShowAppManagementView(MainViewModel viewModel)
        {
            var mainWindow = UnityContainer.Resolve<MainWindowViewModel>();
            mainWindow.Content = viewModel;
            // UpdateView runs after the content is set, each time the page is opened.
            viewModel.UpdateView();
        }
        #endregion

        #region Policy
        /// <summary>
        /// Handles the Policy Changed event.
        /// </summary>
        /// <param name="arg">The arg.</param>
        void PolicyChangedHandler(object arg)
        {
            PolicySet policySet = arg as PolicySet;
            if (policySet != null)
            {
                CanShowLoader = policySet.GetBoolValue(PolicyItem.AppManagementDownloadable);
                // Disables when the policy explicitly forbids the page, or when the device is
                // known to be unsupported. A missing policy value with a supported device enables
                // it.
                if ((CanShowLoader.HasValue && !CanShowLoader.Value) || (MainViewModel != null && !MainViewModel.IsDeviceSupported))
                {
                   // Queued on the UI dispatcher because the policy command may fire off the UI
                   // thread, and the navigation list belongs to the main window.
                   Application.Current.Dispatcher.BeginInvoke(new Action(DisableApplication));
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(EnableApplication));
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Provides the logger of this module.
    /// </summary>
    internal static class LogService
    {
        internal static ILog Logger = PlatformLogService.GetLogger("CalneVio.AppManagement");
    }
}
