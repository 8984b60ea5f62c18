/*
 * Code-behind for the sync operation page; the constructor only loads the layout defined in XAML
 * through InitializeComponent.
 */
using System.Windows.Controls;
using CalneVio.DataSync.Organizer.ViewModel;

namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>
    /// Interaction logic for PimSyncOperationPageView.xaml
    /// </summary>
    public partial class PimSyncOperationPageView : UserControl
    {
        public PimSyncOperationPageView()
        {
            InitializeComponent();
        }
    }
}
