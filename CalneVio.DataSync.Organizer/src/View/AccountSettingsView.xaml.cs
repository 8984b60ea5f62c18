using System.Windows;

namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>The account settings dialog of a category's service (its data context is the SyncConfigViewModel).</summary>
    public partial class AccountSettingsView : Window
    {
        public AccountSettingsView()
        {
            InitializeComponent();
        }
    }
}
