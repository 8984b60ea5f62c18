namespace CalneVio.SoftwareUpdates.View { 

    using System.Windows.Controls;
  
    /// <summary>
    /// The UI that's presented in the bricked device UI when the DD device is unconnectable.
    /// </summary>
    public partial class BrickedUnconnectableUserControl : UserControl {

        /// <summary>
        /// Initializes a new instance of the BrickedUnconnectableUserControl class
        /// </summary>
        public BrickedUnconnectableUserControl() {
            // A fresh instance is created for each device region and for the desktop region.
            InitializeComponent();
        }
    }
}
