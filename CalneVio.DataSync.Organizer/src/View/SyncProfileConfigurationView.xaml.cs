/*
 * Code-behind for the sync profile configuration view; construction only loads its XAML layout.
 */
using System.Windows.Controls;

namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>
    /// Interaction logic for SyncProfileConfigurationView.xaml
    /// </summary>
    public partial class SyncProfileConfigurationView : UserControl
    {
        public SyncProfileConfigurationView()
        {
            InitializeComponent();
        }
    }
}
