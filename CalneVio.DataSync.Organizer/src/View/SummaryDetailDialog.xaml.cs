using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>
    /// This is the dialog that is displayed to the user after a Sync has
    /// completed. It enables the user to see what happened to his data to complete the sync.
    /// </summary>
    public partial class SummaryDetailDialog : Window
    {
        public SummaryDetailDialog()
        {
            // Builds the visual tree; the PreviewKeyDown handler is wired up in the XAML.
            InitializeComponent();
        }

        /// <summary>
        /// Handler for WPF window events.  Closes the dialog in response to the "Esc" key.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // If the key pressed is the Esc key, close the window.
            if (e.Key == Key.Escape)
            {
                // Closing needs no confirmation because this dialog only reports results.
                this.Close();
            }
        }
    }
}
