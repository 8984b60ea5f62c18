/*
 * Takes its view model through the constructor and sets it as DataContext before loading the XAML,
 * so the bindings resolve against it.
 */
using System.Windows.Controls;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Interaction logic for ConentNavigationView.xaml
    /// </summary>
    public partial class ContentNavigationView : UserControl
    {
        public ContentNavigationView(ViewModel.ContentNavigationViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
