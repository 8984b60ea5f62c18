using System.Windows;

namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>
    /// Interaction logic for WaitSpinDialog.xaml
    ///
    /// A simple window with a busy glyph on a wait page. Its content and behavior is driven through a WaitSpinViewModel
    /// that is assigned to as a DataContext.
    /// </summary>
    public partial class WaitSpinDialog : Window
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public WaitSpinDialog()
        {
            // Builds the visual tree; content and behaviour come from the DataContext assigned by
            // the caller.
            InitializeComponent();
        }
    }
}
