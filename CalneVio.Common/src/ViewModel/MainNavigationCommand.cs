using CalneVio.Common.Constants;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// An entry of the main navigation list: a CommandViewModel placed in a group at an order.
    /// </summary>
    public class MainNavigationCommand : ViewModelBase, IMainNavigationItemViewModel
    {
        private bool _isSelected;
        private object _imageSource;
        private object _secondaryNavigationPane;

        public MainNavigationCommand(CommandViewModel navigationCommand, MainNavigationGroup group, int order)
        {
            NavigationCommand = navigationCommand;
            Group = group;
            Order = order;
            _imageSource = navigationCommand.Images != null ? (object)navigationCommand.Images : navigationCommand.ImagePath;
        }

        public CommandViewModel NavigationCommand { get; private set; }

        public bool IsNavigationCommand
        {
            get { return true; }
        }

        public string ItemText
        {
            get { return NavigationCommand.DisplayName; }
            set
            {
                NavigationCommand.DisplayName = value;
                OnPropertyChanged("ItemText");
            }
        }

        public int Order { get; private set; }

        public MainNavigationGroup Group { get; private set; }

        /// <summary>The entry's icon (a pack URI or the icons of its states).</summary>
        public object ImageSource
        {
            get { return _imageSource; }
            set
            {
                _imageSource = value;
                OnPropertyChanged("ImageSource");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>The pane shown below the entry while it is selected.</summary>
        public object SecondaryNavigationPane
        {
            get { return _secondaryNavigationPane; }
            set
            {
                _secondaryNavigationPane = value;
                OnPropertyChanged("SecondaryNavigationPane");
            }
        }
    }

    /// <summary>
    /// The separator (with an optional header) shown above a group of the main navigation list.
    /// </summary>
    public class MainNavigationSeparator : ViewModelBase, IMainNavigationItemViewModel
    {
        public MainNavigationSeparator(int order)
            : this(null, order)
        {
        }

        public MainNavigationSeparator(string headerText, int order)
        {
            ItemText = headerText;
            Order = order;
        }

        public bool IsNavigationCommand
        {
            get { return false; }
        }

        public string ItemText { get; private set; }

        public int Order { get; private set; }

        public MainNavigationGroup Group { get; private set; }

        public bool IsSelected { get; set; }

        public object SecondaryNavigationPane { get; set; }
    }
}
