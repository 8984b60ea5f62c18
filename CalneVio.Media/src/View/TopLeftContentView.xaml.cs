using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using CalneVio.Common.Utils;
using CalneVio.Common.View;
using CalneVio.Media.ViewModel;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;

namespace CalneVio.Media.View
{
    /// <summary>
    /// Interaction logic for TopLeftContentView.xaml
    /// </summary>
    public partial class TopLeftContentView : ViewBase
    {
        /// <summary>
        /// Create a new TopLeftContentView.
        /// </summary>
        /// <param name="viewModel">Top left view model.</param>
        public TopLeftContentView(TopLeftContentViewModel viewModel)
        {
            // The view model is assigned before InitializeComponent so that bindings created by
            // the XAML find it.
            DataContext = viewModel;
            InitializeComponent();
        }

        #region ListBoxEvent Handlers
        /// <summary>
        /// Avoid the view being selected and remaining on screen when clicking an item with the Shift or Ctrl key.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnListBoxPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops the list box from acting on a Shift or Ctrl click,
            // so a modified click never selects an item here.
            if (KeyboardUtils.IsShiftOrCtrlDown)
            {
                e.Handled = true;
            }
        }
        #endregion
    }
}
