using System.Windows;
using System.Windows.Controls;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Interaction logic for UpdateMessageBoxView.xaml
    /// </summary>
    public partial class UpdateMessageBoxView : UserControl
    {
        /// <summary>
        /// Same button handling as MessageBoxViewBase, but for UpdateMessageBoxResult values.
        /// </summary>
        public UpdateMessageBoxView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when the button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnButtonClicked(object sender, RoutedEventArgs e)
        {
            UpdateMessageBoxViewModel vm = DataContext as UpdateMessageBoxViewModel;

            if (null != vm)
            {
                // Tag must hold an UpdateMessageBoxResult; any other value makes the cast throw.
                Button button = (Button)e.Source;
                vm.Result = (UpdateMessageBoxResult)button.Tag;
            }
        }

        /// <summary>
        /// Called when the button is loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnButtonLoaded(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            // Only the default button takes focus, so Enter triggers it.
            if (button.IsDefault)
            {
                button.Focus();
            }
        }
    }
}
