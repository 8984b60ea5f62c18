/*
 * Wizard page that does no more than call InitializeComponent. With no DataContext set in this
 * class, its bindings take the context supplied from outside.
 */
using System.Windows;
using System.Windows.Controls;
using CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard;
using CalneVio.Services.Device;
using CalneVio.Services.Common;

namespace CalneVio.BackupRestore.View.DeviceSwitchWizard
{
  /// <summary>
  /// Interaction logic for NewDeviceSelectionPage.xaml
  /// </summary>
  public partial class NewDeviceSelectionPage : Page
  {
    public NewDeviceSelectionPage()
    {
      InitializeComponent();
    }
  }
}
