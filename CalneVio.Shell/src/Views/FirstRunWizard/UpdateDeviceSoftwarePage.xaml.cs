/*
 * A wizard page for updating device software; its code only loads the XAML.
 */
namespace CalneVio.Shell.Views.FirstRunWizard
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class UpdateDeviceSoftwarePage : Page
    {
        public UpdateDeviceSoftwarePage()
        {
            this.InitializeComponent();
        }
    }
}
