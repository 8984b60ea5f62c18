/*
 * Configures application startup on the Composite Application Library's Unity bootstrapper. The
 * constructor makes sure the application data folder exists, then builds the container and the
 * module catalog ahead of time. The base class's run sequence gets them back through
 * CreateContainer and GetModuleCatalog. CreateShell builds the main window, shows the one-time
 * first-launch dialog, registers shell services that need that window, and queues the
 * application-initialized event.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Composite.UnityExtensions;
using Microsoft.Win32;
using Torrora.Common.Filesystem;
using CalneVio.Common;
using CalneVio.Common.Constants;
using CalneVio.Common.Events;
using CalneVio.Services.Configuration;
using CalneVio.Services.Interfaces;
using CalneVio.Shell.Model;
using CalneVio.Shell.ViewModel;
using CalneVio.Shell.Views;
using DevicePasswordPrompter=CalneVio.Shell.Model.DevicePasswordPrompter;

namespace CalneVio.Shell
{
    /// <summary>
    /// Handles UnityBootstrapper
    /// </summary>
    class Bootstrapper : UnityBootstrapper
    {
        #region Fields
        /// <summary>
        /// Created once in the constructor and handed to the base class by CreateContainer, so the
        /// Container property and the bootstrapper always share this one instance.
        /// </summary>
        private readonly IUnityContainer _container;
        private readonly DirectoryModuleCatalog _catalog;
        #endregion Fields

        #region Constructors

        public Bootstrapper()
        {
            // ProgramData folder might have been deleted after uninstall and making sure to create the folder
            // if the folder do not exist. 
             ConstantFolders.ApplicationData.EnsureExists();
            
            _container = new UnityContainer();
            _catalog = new DirectoryModuleCatalog();
            // The trailing names are the module's dependencies, so this module is initialized only
            // after the DeviceManager and PolicyManager modules, which must be found in the
            // catalog.
            _catalog.AddModule("CalneVio.Shell.MyGallaVia", typeof (MyGallaViaApplication).AssemblyQualifiedName,
                "CalneVio.Services.DeviceManager", 
                "CalneVio.Services.PolicyManager");
            _catalog.AddModule("CalneVio.Shell.DesktopHelperTrayApplication", typeof(DesktopHelperTrayApplication).AssemblyQualifiedName);

            // The Modules folder is resolved beside the entry executable rather than the working
            // directory, so the catalog scans the same place however the program is started.
            _catalog.ModulePath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Modules");
        }

        #endregion Constructors

        #region Properties

        public IUnityContainer Container
        {
            get { return _container; }
        }

        #endregion Properties

        #region Methods


        #region Protected Methods

        protected override IUnityContainer CreateContainer()
        {
            return _container;
        }

        protected override DependencyObject CreateShell()
        {
            MainWindow window = new MainWindow(Container);
            // Called before the window is returned, so the first-launch dialog runs modally before
            // the base class goes on with startup.
            ShowFirstLaunchOptionsWindow();
            IDevicePasswordPrompter passwordPrompter = new DevicePasswordPrompter(window);
            // Registered as container-controlled singletons, so every later Resolve of these
            // interfaces returns these window-bound instances.
            Container.RegisterInstance(passwordPrompter, new ContainerControlledLifetimeManager());
            IDeviceEventHandler deviceEventHandler = new DeviceEventHandler(window, Container);
            Container.RegisterInstance(deviceEventHandler, new ContainerControlledLifetimeManager());
            // BeginInvoke defers the publish until the dispatcher runs its queue, after the
            // current startup call has returned, so subscribers added later in that startup still
            // receive the event.
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                var eventAggregator = Container.Resolve<IEventAggregator>();
                eventAggregator.GetEvent<ApplicationInitializedEvent>().Publish(VoidType.Instance);
            }));
            return window;
        }

        protected override IModuleCatalog GetModuleCatalog()
        {
            return _catalog;
        }

        #endregion Protected Methods

        #region Private method

        private static void ShowFirstLaunchOptionsWindow()
        {

            // The default is true.ToString(), which is "True", and Convert.ToBoolean parses it
            // back. Its result gates the dialog below.
            RegistryEntry firstLaunch = new RegistryEntry("Software\\Example Vendor\\GallaVia\\",
                                                          "FirstLaunch",
                                                          true.ToString(),
                                                          "FirstLaunch",
                                                          Registry.CurrentUser);
            bool isFirstLaunch = Convert.ToBoolean(firstLaunch.GetValue<string>());

            if(isFirstLaunch)
            {
                FirstLaunchOptionsView window = new FirstLaunchOptionsView();
                new FirstLaunchOptionsViewModel(window);
                window.ShowDialog();
                // Written as "False" and saved whatever the dialog returned, so the dialog appears
                // only once per user profile.
                firstLaunch.SetValue(Convert.ToString(false));
                firstLaunch.Save();
            }
        }

        #endregion
         
        #endregion Methods
    }
}
