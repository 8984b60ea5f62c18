using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Practices.Prism.Regions;
using CalneVio.Common.Base;
using CalneVio.Common.View;
using CalneVio.Media.ViewModel;

namespace CalneVio.Media.View
{
    /// <summary>
    /// Interaction logic for TopMainContentView.xaml
    /// </summary>
    public partial class TopMainContentView : UserControl
    {
        /// <summary>
        /// Create a new TopMainContentView.
        /// </summary>
        /// <param name="viewModel">Top main ViewModel.</param>
        public TopMainContentView(TopMainContentViewModel viewModel)
        {
            // The view model is assigned before InitializeComponent so that bindings created by
            // the XAML find it.
            this.DataContext = viewModel;
            InitializeComponent();
        }
    }
}
