namespace CalneVio.AppManagement.ViewModel
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using CalneVio.Common;
    using CalneVio.Common.ViewModel;
    using CalneVio.AppManagement.Resources;
    using CalneVio.Services.Device.SoftwareLoading;

    /// <summary>
    /// Describe the action applied to app
    /// </summary>
    /// 
    public class AppAction
    {
        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        /// <value>The action.</value>
        public UpdateAction Action { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is undo.
        /// </summary>
        /// <value><c>true</c> if this instance is undo; otherwise, <c>false</c>.</value>
        public bool IsUndo { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is enable.
        /// </summary>
        /// <value><c>true</c> if this instance is enable; otherwise, <c>false</c>.</value>
        public bool IsEnable { get; set; }
        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
        public uint? Size { get; set; }
    }

    /// <summary>
    /// Wraps the app infor.
    /// </summary>
    public class ApplicationViewModel : ViewModelBase
    {
        #region fields
        private bool _isSelected;
        private bool _isUISelected;
        #endregion

        #region methods
        #region SegmentCommand methods
        internal void ActionExecute()
        {
            // With no handler assigned, the action command does nothing.
            if (DoActionDelegate!=null)
            {
                DoActionDelegate(this);
            }
        }

        internal void InfoExecute()
        {
            // The dialog is always shown, even without a handler to fill it; in that case its
            // fields stay empty.
            AppInfoViewModel dlg = new AppInfoViewModel();
            if (GetAppInfoDelegate != null)
            {
                GetAppInfoDelegate(this, dlg);
            }
            dlg.ShowView(Application.Current.MainWindow);
        }
        #endregion
        #endregion

        #region delegate properties
        public DoAction DoActionDelegate { get; set; }
        public GetAppInfo GetAppInfoDelegate { get; set; }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the action command.
        /// </summary>
        /// <value>The action command.</value>
        public CommandBase ActionCommand { get; set; }

        /// <summary>
        /// Gets the info command.
        /// </summary>
        /// <value>The info command.</value>
        public CommandBase InfoCommand { get; set; }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The id.</value>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this app is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool IsEnable { get; set; }
        /// <summary>
        /// Gets the action change enum.
        /// </summary>
        /// <value>The action.</value>
        public UpdateAction Action { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this app is selected.
        /// </summary>
        /// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                // A new AppAction is built on every set rather than the existing one being
                // changed, so bindings on AppAction see a new object and refresh. It copies
                // ActionCache, IsUndo, IsEnable and Size as they are at this moment.
                this.AppAction = new AppAction();
                this.AppAction.Action = this.ActionCache;
                this.AppAction.IsSelected = value;
                // IsUndo is read after _isSelected is updated, so it compares the new selection
                // against IsSelectedCache.
                this.AppAction.IsUndo = this.IsUndo;
                this.AppAction.IsEnable = this.IsEnable;
                this.AppAction.Size = this.Size;
                OnPropertyChanged("IsSelected");
                OnPropertyChanged("AppAction");
            }
        }
        public UpdateAction ActionCache { get; set; }
        public bool IsSelectedCache { get; set; }
        public bool IsUndo
        {
            get
            {
                // True only when the current selection differs from the cached one. For example,
                // cached true and now false means the user undid the action.
                if (this.IsSelected == this.IsSelectedCache)
                {
                    return false;
                }
                return true;
            }
        }
        public AppAction AppAction { get; set; }

        public string DeviceImage { get; set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
        public uint? Size { get; set; }

        /// <summary>
        /// Gets or sets the update version.
        /// </summary>
        /// <value>The update version.</value>
        public string UpdateVersion { get; set; }

        /// <summary>
        /// Gets or sets the size of the update.
        /// </summary>
        /// <value>The size of the update.</value>
        public uint? UpdateSize { get; set; }

        /// <summary>
        /// Gets or sets the size when apply the action.
        /// </summary>
        /// <value>The size apply action.</value>
        public uint ActionSize { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this is an update.
        /// </summary>
        /// <value><c>true</c> if update; otherwise, <c>false</c>.</value>
        public bool Update { get; set; }

        public ApplicationViewModel Parent { get; set; }

        public Collection<ApplicationViewModel> Children { get; set; }

        public bool IsUISelected
        {
            get
            {
                return this._isUISelected;
            }

            set
            {
                this._isUISelected = value;
                base.OnPropertyChanged("IsUISelected");
            }
        }
        #endregion

        #region constructors
        public ApplicationViewModel()
        {
            // Children starts empty and never null, so callers can add to it without a check.
            Children = new Collection<ApplicationViewModel>();
            this.DeviceImage = @"/CalneVio.AppManagement;component/Resources/app_management.png";

            ActionCommand = new CommandBase((p) => 
            {
                ActionExecute();
            });
            InfoCommand = new CommandBase((p) =>
            {
                InfoExecute();
            });
        }
        #endregion
    }
}
