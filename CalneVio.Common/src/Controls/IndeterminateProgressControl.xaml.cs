using System.Windows;
using System.Windows.Controls;

namespace CalneVio.Common.Controls
{
    /// <summary>
    /// Interaction logic for IndeterminateProgressControl.xaml
    /// </summary>
    public partial class IndeterminateProgressControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IndeterminateProgressControl"/> class.
        /// </summary>
        public IndeterminateProgressControl(object viewModel)
        {
            InitializeComponent();

            // The view model becomes the DataContext inherited by the content. The progress bar
            // itself binds nothing.
            DataContext = viewModel;
        }
    }
}
