/*
 * Code-behind for the category folder configuration view; the constructor just loads the layout
 * defined in XAML.
 */
using System.Windows.Controls;

namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>
    /// Interaction logic for SyncCategoryFolderConfigurationView.xaml
    /// </summary>
    public partial class SyncCategoryFolderConfigurationView : UserControl
    {
        public SyncCategoryFolderConfigurationView()
        {
            InitializeComponent();
        }
    }
}
