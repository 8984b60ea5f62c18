using System.Windows.Controls;

namespace CalneVio.Shell.Views.DeviceSwitchWizard
{
	/// <summary>
    /// A class for an object used to represent the device switch wizard step that will prep a new destination device.
    /// The object makes heavy use of xaml and WPF to bring a nice looking control to life.
    /// </summary>
    public partial class DestinationDevicePreflightPrepView : UserControl
    {
        /// <summary>
        /// Constructor for this class.
        /// </summary>
    	public DestinationDevicePreflightPrepView()
    	{
    		// Loads the XAML-defined content; the view has no code-behind logic beyond this.
    		this.InitializeComponent();
    	}
	}
}
