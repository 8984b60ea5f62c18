using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalneVio.Common.Controls
{
    /// <summary>
    /// Interaction logic for FileToolbar.xaml
    /// </summary>
    public partial class FileToolbar : UserControl
    {
        /// <summary>
        /// The XAML buttons bind to these through a RelativeSource pointing at this toolbar. A
        /// command left unset gives a button with no action.
        /// </summary>
        public static readonly DependencyProperty NewFolderCommandProperty =
            DependencyProperty.Register("NewFolderCommand", typeof (ICommand), typeof (FileToolbar));

        public static readonly DependencyProperty IconViewCommandProperty =
            DependencyProperty.Register("IconViewCommand", typeof (ICommand), typeof (FileToolbar));

        public static readonly DependencyProperty ThumbnailViewCommandProperty =
            DependencyProperty.Register("ThumbnailViewCommand", typeof (ICommand), typeof (FileToolbar));

        public static readonly DependencyProperty DetailsViewCommandProperty =
            DependencyProperty.Register("DetailsViewCommand", typeof (ICommand), typeof (FileToolbar));

        public static readonly DependencyProperty ContentViewCommandProperty =
            DependencyProperty.Register("ContentViewCommand", typeof (ICommand), typeof (FileToolbar));

        public static readonly DependencyProperty RefreshCommandProperty =
            DependencyProperty.Register("RefreshCommand", typeof (ICommand), typeof (FileToolbar));

        /// <summary>
        /// This defaults to false, so the search field stays collapsed until set, because
        /// BooleanToVisibilityConverter maps false to Collapsed.
        /// </summary>
        public static readonly DependencyProperty IsSearchVisibleProperty =
            DependencyProperty.Register("IsSearchVisible", typeof (bool), typeof (FileToolbar));

        /// <summary>
        /// When this is null the Refresh button shows no tooltip.
        /// </summary>
        public static readonly DependencyProperty RefreshToolTipProperty =
            DependencyProperty.Register("RefreshToolTip", typeof (string), typeof (FileToolbar));

        public static readonly DependencyProperty LastViewedDriveProperty =
            DependencyProperty.Register("LastViewedDrive", typeof (object), typeof (FileToolbar));

        /// <summary>
        /// These strings must match the names passed to Register above.
        /// </summary>
        private const string NewFolderCommandName = "NewFolderCommand";
        private const string IconViewCommandName = "IconViewCommand";
        private const string ThumbnailViewCommandName = "ThumbnailViewCommand";
        private const string DetailsViewCommandName = "DetailsViewCommand";
        private const string ContentViewCommandName = "ContentViewCommand";
        private const string RefreshCommandName = "RefreshCommand";
        private const string IsSearchVisibleName = "IsSearchVisible";
        private const string RefreshToolTipName = "RefreshToolTip";

        /// <summary>
        /// Initializes a new instance of the <see cref="FileToolbar"/> class.
        /// </summary>
        public FileToolbar()
        {
            // This must run first, because it assigns the named radio buttons that the
            // Is*ViewChecked properties read.
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the new folder command.
        /// </summary>
        /// <value>The new folder command.</value>
        /// <summary>The drive the documents view showed last.</summary>
        public object LastViewedDrive
        {
            get { return GetValue(LastViewedDriveProperty); }
            set { SetValue(LastViewedDriveProperty, value); }
        }

        public ICommand NewFolderCommand
        {
            get { return (ICommand)GetValue(NewFolderCommandProperty); }
            set { SetValue(NewFolderCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the icon view command.
        /// </summary>
        /// <value>The icon view command.</value>
        public ICommand IconViewCommand
        {
            get { return (ICommand) GetValue(IconViewCommandProperty);}
            set { SetValue(IconViewCommandProperty, value);}
        }

        /// <summary>
        /// Gets or sets the thumbnail view command.
        /// </summary>
        /// <value>The thumbnail view command.</value>
        public ICommand ThumbnailViewCommand
        {
            get { return (ICommand) GetValue(ThumbnailViewCommandProperty);}
            set { SetValue(ThumbnailViewCommandProperty, value);}
        }

        /// <summary>
        /// Gets or sets the details view command.
        /// </summary>
        /// <value>The details view command.</value>
        public ICommand DetailsViewCommand
        {
            get { return (ICommand) GetValue(DetailsViewCommandProperty);}
            set { SetValue(DetailsViewCommandProperty, value);}
        }

        /// <summary>
        /// Gets or sets the content view command.
        /// </summary>
        /// <value>The content view command.</value>
        public ICommand ContentViewCommand
        {
            get { return (ICommand) GetValue(ContentViewCommandProperty);}
            set { SetValue(ContentViewCommandProperty, value);}
        }

        /// <summary>
        /// Gets or sets the refresh command.
        /// </summary>
        /// <value>The refresh command.</value>
        public ICommand RefreshCommand
        {
            get { return (ICommand) GetValue(RefreshCommandProperty);}
            set { SetValue(RefreshCommandProperty, value);}
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="FileToolbar"/> is search visible.
        /// </summary>
        /// <value><c>true</c> if search visible; otherwise, <c>false</c>.</value>
        public bool IsSearchVisible
        {
            get { return (bool) GetValue(IsSearchVisibleProperty);}
            set { SetValue(IsSearchVisibleProperty, value);}
        }

        /// <summary>
        /// Gets or sets the refresh tool tip.
        /// </summary>
        /// <value>The refresh tool tip.</value>
        public string RefreshToolTip
        {
            get { return (string) GetValue(RefreshToolTipProperty);}
            set { SetValue(RefreshToolTipProperty, value);}
        }

        /// <summary>
        /// Gets the is icon view checked.
        /// </summary>
        /// <value>The is icon view checked.</value>
        public bool? IsIconViewChecked
        {
            get 
            {  
                // The value is read straight from the radio button, so it reflects the user's last
                // click rather than any command result. All four share the group FileViewMode, so
                // at most one reads true. IsChecked is a bool?, so null can come through.
                return IconViewRadioButton.IsChecked; 
            }
            
        }

        /// <summary>
        /// Gets the is thumbnail view checked.
        /// </summary>
        /// <value>The is thumbnail view checked.</value>
        public bool? IsThumbnailViewChecked
        {
            get 
            {
                return ThumbnailViewRadioButton.IsChecked; 
            }
        }

        /// <summary>
        /// Gets the is detail view checked.
        /// </summary>
        /// <value>The is detail view checked.</value>
        public bool? IsDetailViewChecked
        {
            get 
            {
                return DetailViewRadioButton.IsChecked;
            }
        }

        /// <summary>
        /// Gets the is content view checked.
        /// </summary>
        /// <value>The is content view checked.</value>
        public bool? IsContentViewChecked
        {
            get
            {
                return ContentViewRadioButton.IsChecked;
            }
        }
    }
}
