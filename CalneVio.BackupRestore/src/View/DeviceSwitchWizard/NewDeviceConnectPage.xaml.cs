/*
 * Loads this wizard page's XAML content and nothing else. Because no DataContext is assigned here,
 * its bindings use whatever context the page is given from outside.
 */
using System.Windows;
using System.Windows.Controls;
using CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard;
using CalneVio.Services.Device;
using CalneVio.Services.Common;

namespace CalneVio.BackupRestore.View.DeviceSwitchWizard
{
  /// <summary>
  /// Interaction logic for NewDeviceConnectPage.xaml
  /// </summary>
  public partial class NewDeviceConnectPage : Page
  {
    public NewDeviceConnectPage()
    {
      InitializeComponent();
    }
  }
}
