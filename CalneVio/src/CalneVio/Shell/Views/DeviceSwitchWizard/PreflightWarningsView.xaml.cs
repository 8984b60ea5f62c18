using System.Windows.Controls;

namespace CalneVio.Shell.Views.DeviceSwitchWizard
{
    /// <summary>
    /// The custom content of the device-switch preflight warnings dialog; its DataContext is the
    /// PreflightWarningsViewModel (Body, Warnings).
    /// </summary>
    public partial class PreflightWarningsView : UserControl
    {
        public PreflightWarningsView()
        {
            InitializeComponent();
        }
    }
}
