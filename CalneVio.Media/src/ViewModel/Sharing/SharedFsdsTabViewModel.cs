using System.Collections.ObjectModel;
using System.Windows.Input;
using JetBrains.Annotations;
using Microsoft.Practices.Composite.Presentation.Commands;
using Torrora.Common.Filesystem;
using CalneVio.Common.Commands;
using CalneVio.Media.Controllers.FileSystem;
using CalneVio.Media.Controllers.Sharing;
using CalneVio.Common.ViewModel;
using Torrora.Media.Sync;
using CalneVio.Common.Utilities;
using Torrora.Common.Utilities;


namespace CalneVio.Media.ViewModel.Sharing
{
    /// <summary>
    /// Tab listing folders shared for one FSDS service type; the controller built in the
    /// constructor owns the command wiring and is disposed with this view model.
    /// </summary>
    public class SharedFsdsTabViewModel<TService> : ViewModelBase
        where TService : class, IFsdsSyncService
    {
        #region Fields

        private readonly SharedFsdsTabController<TService> _controller;

        private ObservableCollection<SharedFsdsFolder> _selectedItems;
        private bool _isBusy;

        #endregion

        #region Constructors

        /// <summary>
        /// Collections are created before the controller because the controller receives this
        /// instance and may read them while it is constructed.
        /// </summary>
        public SharedFsdsTabViewModel(IFsdsStrings fsdsStrings)
        {
            Items = new ObservableCollection<SharedFsdsFolder>();
            FsdsStrings = fsdsStrings;
            _selectedItems = new ObservableCollection<SharedFsdsFolder>();

            // The controller is built last, after Items, FsdsStrings and the selection collection
            // exist.
            _controller = new SharedFsdsTabController<TService>(this);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Gets or sets the load options command.
        /// </summary>
        /// <value>The load options command.</value>
        public ICommand LoadOptionsCommand { get; set; }

        /// <summary>
        /// Gets or sets the Folder Check Box command.
        /// </summary>
        /// <value>The Folder Check Box command.</value>
        public ICommand FolderCheckBoxCommand { get; set; }

        /// <summary>
        /// Gets or sets the apply changes command.
        /// </summary>
        /// <value>The apply changes command.</value>
        public ICommand ApplyChangesCommand { get; set; }

        #endregion

        #region Properties

        internal IFsdsStrings FsdsStrings { get; private set; }

        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        /// <value>The items.</value>
        public ObservableCollection<SharedFsdsFolder> Items { get; set; }

        /// <summary>
        /// Gets or sets the selected items.
        /// </summary>
        /// <value>The selected items.</value>
        public ObservableCollection<SharedFsdsFolder> SelectedItems
        {
            get
            {
                return _selectedItems;
            }
            // Replacing the collection raises SelectedItems; changes made inside the current
            // collection raise only the collection's own notifications.
            set
            {
                _selectedItems = value;
                OnPropertyChanged("SelectedItems");
            }
        }

        /// <summary>
        /// Gets the message to select folders.
        /// </summary>
        /// <value>The message to select folders.</value>
        public string SelectFoldersMessage
        {
            get
            {
                return FsdsStrings.SelectFoldersForMediaSharing;
            }
        }

        /// <summary>
        /// Gets or sets the add command.
        /// </summary>
        /// <value>The add command.</value>
        public ICommand AddCommand { get; set; }

        /// <summary>
        /// Gets or sets the remove key command.
        /// </summary>
        /// <value>The remove key command.</value>
        public ICommand RemoveKeyCommand { get; set; }

        /// <summary>
        /// Gets or sets the remove list view item command.
        /// </summary>
        /// <value>The remove list view item command.</value>
        public ICommand RemoveListViewItemCommand { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is busy.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is busy; otherwise, <c>false</c>.
        /// </value>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            // Raised on every assignment, even when the value is unchanged.
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds the shared folder.
        /// </summary>
        /// <param name="selectedPath">The selected path.</param>
        /// <param name="isSelected">if set to <c>true</c> [is selected].</param>
        public void AddSharedFolder(string selectedPath, bool isSelected)
        {
            // Adds without any duplicate check, so calling twice with the same path lists the
            // folder twice.
            var folderPath = new FolderPath(selectedPath);

            var sharedFsdsFolder = new SharedFsdsFolder
                {
                    FolderPath = folderPath,
                    IsSelected = isSelected
                };

            Items.Add(sharedFsdsFolder);
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Disposes the controller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the managed controller is released; on the finalizer path nothing here is
            // touched.
            if (disposing)
            {
                _controller.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
