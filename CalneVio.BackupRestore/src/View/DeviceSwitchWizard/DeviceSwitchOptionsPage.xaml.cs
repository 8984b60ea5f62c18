/*
 * Wizard page whose code-behind only loads the XAML content. It sets no DataContext, so its
 * bindings depend on the one the page receives from outside.
 */
using System.Windows;
using System.Windows.Controls;
using CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard;
using CalneVio.Services.Device;
using CalneVio.Services.Common;

namespace CalneVio.BackupRestore.View.DeviceSwitchWizard
{
  /// <summary>
  /// Interaction logic for DeviceSwitchOptionsPage.xaml
  /// </summary>
  public partial class DeviceSwitchOptionsPage : Page
  {
    public DeviceSwitchOptionsPage()
    {
      InitializeComponent();
    }
  }
}
