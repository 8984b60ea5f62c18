using System.Windows;

namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>The sync log settings dialog (its data context is a LogSettingsViewModel).</summary>
    public partial class LogSettingsView : Window
    {
        public LogSettingsView()
        {
            InitializeComponent();
        }
    }
}
