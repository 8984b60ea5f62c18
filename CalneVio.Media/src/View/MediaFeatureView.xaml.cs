/*
 * Code-behind for a view that takes its view model as DataContext before building its XAML-defined
 * components.
 */
using CalneVio.Common.ViewModel;

namespace CalneVio.Media.View
{
    /// <summary>
    /// Interaction logic for MediaFeatureView.xaml
    /// </summary>
    public partial class MediaFeatureView
    {
        public MediaFeatureView(ViewModelBase viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
