using System.Windows.Controls;
using CalneVio.DataSync.Organizer.ViewModel;

namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>The sync log option of the options pages.</summary>
    public partial class EnableSyncLogSettingView : UserControl
    {
        internal EnableSyncLogSettingView(EnableSyncLogSettingViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
