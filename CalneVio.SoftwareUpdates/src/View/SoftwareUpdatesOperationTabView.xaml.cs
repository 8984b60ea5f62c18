namespace CalneVio.SoftwareUpdates.View { 
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SoftwareUpdatesOperationTabView.xaml
    /// </summary>
    public partial class SoftwareUpdatesOperationTabView : UserControl {
        
        /// <summary>
        /// Initializes a new instance of the SoftwareUpdatesOperationTabView class.
        /// </summary>
        public SoftwareUpdatesOperationTabView() {
            // The view has no code-behind logic; it is set up only by its XAML.
            InitializeComponent();
        }
    }
}
