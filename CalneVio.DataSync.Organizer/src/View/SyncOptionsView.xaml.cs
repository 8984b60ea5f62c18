using System.Windows;
using System.Windows.Interop;
using CalneVio.Common.View;

namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>
    /// Interaction logic for SyncOptionsView.xaml
    /// </summary>
    public partial class SyncOptionsView : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SyncOptionsView()
        {
            // OK and Cancel both close the window; their bound commands save or reload the options.
            InitializeComponent();
            // Attach to the button click event; Wire up the close button event handler
            OkayButton.Click += new RoutedEventHandler
            (
                CloseButton_Click
            );
            CancelButton.Click += new RoutedEventHandler
            (
                CloseButton_Click
            );
        }


        /// <summary>
        /// Event handler to perform whatever activity is necessary upon click of the Okay or Cancel buttons.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons share this handler, so it sets no DialogResult.
            Close();
        }

        /// <summary>
        /// This override prevents the user from resizing the window or using the system or applications icon 
        /// to pop-up the window context menu.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(System.EventArgs e)
        {
            // The native window style can only be changed once the window handle exists, which is
            // why this is done here.
            base.OnSourceInitialized(e);
            WindowHelper.ResetWindow(this, WinStyle.Standard);
        }
    }
}
