/*
 * Code-behind for the sync category configuration view; the constructor only loads its XAML
 * layout.
 */
using System.Windows.Controls;

namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>
    /// Interaction logic for SyncCategoryConfigurationView.xaml
    /// </summary>
    public partial class SyncCategoryConfigurationView : UserControl
    {
        public SyncCategoryConfigurationView()
        {
            InitializeComponent();
        }
    }
}
