using System.Windows;
using CalneVio.Media.ViewModel;

namespace CalneVio.Media.View
{
    /// <summary>
    /// Interaction logic for HomeItemThumbnailView.xaml
    /// </summary>
    public partial class HomeItemThumbnailView
    {
        #region Constructors

        /// <summary>
        /// Called by the HomeItemView in order to accept its viewmodel.
        /// </summary>
        public HomeItemThumbnailView(HomeItemThumbnailViewModel viewModel)
            : base()
        {
            // The view model is set before InitializeComponent, so bindings resolve against it on
            // first load.
            DataContext = viewModel;
            InitializeComponent();
        }

        #endregion
    }
}
