using System.Windows.Controls;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Interaction logic for ApplicationWireframeContentView.xaml
    /// </summary>
    public partial class ApplicationWireframeContentView : ViewBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationWireframeContentView"/> class.
        /// </summary>
        /// <param name="viewModel"></param>
        public ApplicationWireframeContentView(ViewModel.ApplicationWireframeContentViewModel viewModel)
        {
            // DataContext is set before InitializeComponent, so markup bindings resolve against
            // the view model as soon as they are created.
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
