/*
 * A wizard page that moves keyboard focus to its add-device button each time that button is shown,
 * so the button can be used without clicking it first.
 */
namespace CalneVio.Shell.Views.FirstRunWizard
{
    using CalneVio.Shell.ViewModel.FirstRunWizard;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AddCopyDevicePage.xaml
    /// </summary>
    public partial class AddCopyDevicePage : Page
    {
        public AddCopyDevicePage()
        {
            this.InitializeComponent();
            AddDeviceButton.IsVisibleChanged += new DependencyPropertyChangedEventHandler(AddDeviceButton_IsVisibleChanged);
        }

        private void AddDeviceButton_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null)
            {
                Button button = sender as Button;
                if (button != null)
                {
                    // IsVisibleChanged is raised both when the button appears and when it
                    // disappears. Only the change to Visible takes focus; hiding the button leaves
                    // focus where it is.
                    if (button.Visibility == Visibility.Visible)
                    {
                        button.Focus();
                    }
                }
            }
        }
    }
}
