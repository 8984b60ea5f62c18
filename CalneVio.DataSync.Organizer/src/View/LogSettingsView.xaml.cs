using System.Windows;

namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>The sync log settings dialog (its data context is a LogSettingsViewModel).</summary>
    public partial class LogSettingsView : Window
    {
        public LogSettingsView()
        {
            InitializeComponent();
            // OK and Cancel run their bound commands and close the window, as SyncOptionsView does.
            OkayButton.Click += CloseButton_Click;
            CancelButton.Click += CloseButton_Click;
        }

        void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
