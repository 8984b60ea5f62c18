namespace CalneVio.AppManagement.ViewModel
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using CalneVio.AppManagement.View;
    using CalneVio.Common.ViewModel;

    public class Module
    {
        public string Name { get; set; }
        public string InstalledVersion { get; set; }
        public string AvailableVersion { get; set; }

        #region constructors
        public Module()
        {
        }
        #endregion
    }

    public class Dependency
    {
        public string Name { get; set; }
        public uint Size { get; set; }

        #region constructors
        public Dependency()
        {
        }
        #endregion
    }

    /// <summary>
    /// 
    /// </summary>
    public class AppInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// The info view
        /// </summary>
        private AppInfoView _view;

        /// <summary>
        /// Gets or sets the modules.
        /// </summary>
        public ObservableCollection<Module>
            Modules { get; set; }

        /// <summary>
        /// Gets or sets the dependencies.
        /// </summary>
        public ObservableCollection<Dependency> Dependencies { get; set; }

        /// <summary>
        /// Gets the name of the app.
        /// </summary>
        /// <value>The name of the app.</value>
        public string AppName { get; set; }
        /// <summary>
        /// Gets the app version.
        /// </summary>
        /// <value>The app version.</value>
        public string AppVersion { get; set; }
        /// <summary>
        /// Gets the app company.
        /// </summary>
        /// <value>The app company.</value>
        public string AppCompany { get; set; }
        /// <summary>
        /// Gets the app copyright.
        /// </summary>
        /// <value>The app copyright.</value>
        public string AppCopyright { get; set; }
        /// <summary>
        /// Gets the app location.
        /// </summary>
        /// <value>The app location.</value>
        public string AppLocation { get; set; }
        /// <summary>
        /// Gets the app description.
        /// </summary>
        /// <value>The app description.</value>
        public string AppDescription { get; set; }

        #region constructors
        public AppInfoViewModel()
        {
            Modules = new ObservableCollection<Module>();
            Dependencies = new ObservableCollection<Dependency>();
        }
        #endregion

        #region public methods
        /// <summary>
        /// Shows the view.
        /// </summary>
        /// <returns>always true.</returns>
        public bool ShowView(System.Windows.Window owner)
        {
            // A new view is built for every call. ShowDialog blocks until it closes, and the
            // reference is then dropped.
            _view = new AppInfoView(this);
            _view.Owner = owner;
            _view.ShowDialog();
            _view = null;
            return true;
        }
        #endregion
    }
}
