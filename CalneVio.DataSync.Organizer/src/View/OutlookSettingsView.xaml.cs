using System.Windows;
using System.Windows.Controls;

namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>
    /// Interaction logic for OutlookSettingsView.xaml
    /// </summary>
    public partial class OutlookSettingsView : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OutlookSettingsView()
        {
            // Builds the visual tree from the XAML markup.
            InitializeComponent();
        }
    }
}
