/*
 * Base for a media feature with a device tab and a computer tab, where T is the sync service and K
 * the import service. Setting SelectedIndex saves the index to local-user configuration and
 * refreshes the status bar. Index 0 selects the GallaVia tab and checks its import path first, and
 * any other index uses the computer tab. Subclasses must assign Controller, ComputerFsdsViewModel
 * and GallaViaFsdsViewModel before SelectedIndex is set or Dispose runs, because those members use
 * them without null checks.
 */
namespace CalneVio.Media.ViewModel.FileSystem
{
    using System.Collections;
    using Microsoft.Practices.Unity;
    using CalneVio.Common.Configuration;
    using CalneVio.Common.ViewModel;
    using CalneVio.Media.Controllers;
    using Torrora.Media.Sync;
    using Services.Configuration;
    using Torrora.Application.Utilities.Configuration;

    public abstract class FsdsFeatureViewModelBase<T, K>: MediaFeatureViewModel
        where T : class, IFsdsSyncService
        where K : class, IFsdsImportService
    {
        #region Fields (3)

        object _contentDevice;
        object _contentComputer;
        int _selectedIndex;

        #endregion Fields

        #region Constructors (1)

        protected FsdsFeatureViewModelBase()
        {
            IsFeatureSupported = true;
        }

        #endregion Constructors

        #region Properties (6)

        /// <summary>
        /// Gets or sets the FilelSystemDataSync controller
        /// </summary>
        /// <value>The FilelSystemDataSync controller.</value>
        internal FsdsFeatureController<T, K> Controller { get; set; }

        /// <summary>
        /// Computer tab content.
        /// </summary>
        /// <value>The computer FSDS view model.</value>
        protected ComputerFsdsViewModel<T> ComputerFsdsViewModel { get; set; }

        /// <summary>
        /// Gets or sets the view model associated with the GallaVia.
        /// </summary>
        /// <value>The gallavia FSDS view model.</value>
        protected GallaViaFsdsViewModel<K> GallaViaFsdsViewModel { get; set; }

        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                // The field is written before ShowActiveContent so that it reads the new index,
                // and the notification comes last.
                _selectedIndex = value;
                ShowActiveContent();
                this.OnPropertyChanged("SelectedIndex");
            }
        }

        public object ContentDevice
        {
            get
            {
                return _contentDevice;
            }
            set
            {
                _contentDevice = value;
                this.OnPropertyChanged("ContentDevice");
            }
        }

        public object ContentComputer
        {
            get
            {
                return _contentComputer;
            }
            set
            {
                _contentComputer = value;
                this.OnPropertyChanged("ContentComputer");
            }
        }

        #endregion Properties

        #region Methods (4)

        // Public Methods (3)

        public void ShowActiveContent()
        {
            // Only index 0 triggers the import path check. Every other value, negatives included,
            // skips it.
            if (SelectedIndex == 0)
            {
                GallaViaFsdsViewModel.CheckImportPath();
            }

            // The index is saved under the PicturesTabSelectedIndex setting whatever media this
            // feature handles.
            SimpleConfiguration.CommitSetting(
                MediaSyncApplication.Resolver,
                MediaConfiguration.MediaSection,
                ConfigurationLevel.LocalUser,
                MediaConfiguration.PicturesTabSelectedIndex,
                SelectedIndex);
            SetStatusBarContent();
        }

        public override IEnumerable GetStatusPaneContent()
        {
            // Uses the same split as ShowActiveContent: 0 gives the GallaVia pane and any other
            // value gives the computer pane.
            if (SelectedIndex == 0)
            {
                return GallaViaFsdsViewModel.StatusPaneContent;
            }

            return ComputerFsdsViewModel.StatusPaneContent;
        }

        // Private Methods (1)

        private void SetStatusBarContent()
        {
            // With no device connected, the status bar is cleared instead of showing either tab's
            // content.
            StatusBarContent = IsDeviceConnected ? GetStatusPaneContent() : null;
        }

        #endregion Methods

        #region Methods (1)

        // Protected Methods (1)

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // The content properties are cleared first, each raising a change notification,
                // before the controller and the computer view model are disposed.
                ContentDevice = null;
                ContentComputer = null;
                StatusBarContent = null;
                // GallaViaFsdsViewModel is not disposed here.
                Controller.Dispose();
                ComputerFsdsViewModel.Dispose();
            }

            base.Dispose(isDisposing);
        }
        #endregion Methods
    }
}
