using System.Windows;
using System.Windows.Controls;

namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>
    /// Interaction logic for SyncResultView.xaml
    /// </summary>
    public partial class SyncResultView : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SyncResultView()
        {
            // Builds the visual tree from the XAML so that named elements and bindings exist
            // before use.
            InitializeComponent();
        }
    }
}
