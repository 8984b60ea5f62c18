namespace CalneVio.Media.ViewModel
{
    using System.Windows.Input;
    using CalneVio.Common.Resources;
    using CalneVio.Common.ViewModel;
    using CalneVio.Media.ViewModel.Music;
    using Torrora.Media;

    /// <summary>
    /// CommandViewModel class that provides a two state checkbox to indicate additional info.
    /// </summary>
    public class MediaListItemViewModel<T>: CommandViewModel, IMusicViewModel, ISelectableMediaViewModel where T: IMediaItem
    {
        #region Fields (5)

        bool _isChecked;
        bool _isEnabled;
        string _checkedState;
        bool _isSelected;

        /// <summary>
        /// MediaListItemViewModel internal command execution flag. This flag is used to temporarily skip
        /// command execution of MediaListItemViewModel when set to false.
        /// </summary>
        bool _shouldExecuteCommand;

        #endregion Fields

        #region Constructors (1)

        internal MediaListItemViewModel(IMediaItemList<T> mediaList, bool isChecked, bool isEnabled,
                                        string commandName, ICommand command)
            : base(commandName, command)
        {
            MediaList = mediaList;
            _isChecked = isChecked;
            _isEnabled = isEnabled;
            SortPriority = 50;
            _isSelected = false;
            _shouldExecuteCommand = true;
        }

        #endregion Constructors

        #region Properties (8)

        /// <summary>
        /// Gets or sets the ListItem Model
        /// </summary>
        /// <value>The sync model.</value>
        public IMediaItemList<T> MediaList { get; set; }

        public IMediaItem Item
        {
            get
            {
                return MediaList;
            }
        }

        public int SortPriority { get; set; }

        public string Name
        {
            get
            {
                return MediaList.Name;
            }
        }

        public string FilterText
        {
            get
            {
                return MediaList.FilterText;
            }
        }

        public bool IsFilteredOut { get; set; }

        /// <summary>
        /// Checks or unchecks a single item in the Sync drop down list.
        /// </summary>
        public bool Checked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;

                    // The new value is already stored before the command runs. If CanExecute
                    // refuses, the exception leaves the new state in place without a Checked
                    // notification.
                    if (_shouldExecuteCommand)
                    {
                        if (!Command.CanExecute(this))
                        {
                            throw new System.InvalidOperationException(
                                "MediaListItemViewModel::Checked - Could not execute command");
                        }

                        Command.Execute(this);
                    }

                    OnPropertyChanged("Checked");
                }
                // CheckedState is recomputed even when Checked does not change, so the first
                // assignment fills it in. Until then it stays null, because the constructor sets
                // only the field.
                CheckedState = _isChecked ? Language.___Checked : Language.___Unchecked;
            }
        }

        public string CheckedState
        {
            get
            {
                return _checkedState;
            }

            private set
            {
                if (_checkedState != value)
                {
                    _checkedState = value;
                    OnPropertyChanged("CheckedState");
                }
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        #endregion Properties

        #region Methods (2)

        // Public Methods (2)

        /// <summary>
        /// Sets the internal flag that directs whether or not this MediaListItemViewModel executes its associated
        /// command directly on "Checked" property change. This change is done without executing this view model's command.
        /// </summary>
        public void SetCheckedNoCommand(bool newCheckState)
        {
             // If the Checked setter throws, the flag is not restored, and later checks will skip
             // the command too.
             _shouldExecuteCommand = false;
             Checked = newCheckState;
             _shouldExecuteCommand = true;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", DisplayName, CheckedState);
        }
        #endregion Methods
    }
}
