namespace CalneVio.SoftwareUpdates.View { 
    using System.Windows.Controls;

    /// <summary>
    /// The UI that allows for forced restore and troubleshooting of the bricked device
    /// </summary>
    public partial class BlockedStateBrickedDeviceView : UserControl {

        /// <summary>
        /// Initializes a new instance of the BlockedStateBrickedDeviceView class.
        /// </summary>
        public BlockedStateBrickedDeviceView() {
            // The view has no logic of its own; its content comes entirely from the XAML.
            InitializeComponent();
        }
    }
}
