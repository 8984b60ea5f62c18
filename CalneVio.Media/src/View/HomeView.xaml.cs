using System.Windows;
using System.Windows.Controls;
using CalneVio.Media.ViewModel;
using Torrora.Common.Utilities;

namespace CalneVio.Media.View
{
    /// <summary>
    /// Interaction logic for HomeContentView.xaml
    /// </summary>
    public partial class HomeView
    {
        /// <summary>
        /// Called by the HomeViewModel in order to accept it as the view's view model.
        /// </summary>
        public HomeView(HomeContentViewModel viewModel)
            : base()
        {
            // The view model is set before InitializeComponent, so bindings resolve against it on
            // first load.
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
