using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using CalneVio.Common.Base;
using CalneVio.Common.View;
using CalneVio.Media.ViewModel;

namespace CalneVio.Media.View
{
    /// <summary>
    /// Interaction logic for NavigationView.xaml
    /// </summary>
    public partial class NavigationView : UserControl
    {
        /// <summary>
        /// Create a new NavigationView
        /// </summary>
        /// <param name="viewModel">Navigation view model.</param>
        public NavigationView(NavigationViewModel viewModel)
        {
            // The view model is assigned before InitializeComponent so that bindings created by
            // the XAML find it.
            this.DataContext = viewModel;

            InitializeComponent();
        }

    }
}
