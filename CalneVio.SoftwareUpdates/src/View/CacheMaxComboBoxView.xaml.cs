namespace CalneVio.SoftwareUpdates.View {
    using System.Windows.Controls;

    using CalneVio.SoftwareUpdates.ViewModel;

    /// <summary>
    /// Interaction logic for CacheMaxComboBoxView.xaml
    /// </summary>
    public partial class CacheMaxComboBoxView {

        /// <summary>
        /// Initializes a new instance of the CacheMaxComboBoxView class.
        /// </summary>
        public CacheMaxComboBoxView(DeviceSoftwareUpdatesManager deviceSoftwareUpdatesManager) {

            InitializeComponent();

            // Bindings reach the manager directly, and changing the selection writes the cache
            // limit to the registry.
            DataContext = deviceSoftwareUpdatesManager;
        }
    }
}
