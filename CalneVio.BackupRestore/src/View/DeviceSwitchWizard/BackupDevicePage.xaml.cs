/*
 * Wizard page that only loads its XAML content. No DataContext is set here, so its bindings use
 * whatever DataContext the page receives from outside this class.
 */
using System.Windows;
using System.Windows.Controls;
using CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard;
using CalneVio.Services.Device;
using CalneVio.Services.Common;

namespace CalneVio.BackupRestore.View.DeviceSwitchWizard
{
  /// <summary>
  /// Interaction logic for BackupDevicePage.xaml
  /// </summary>
  public partial class BackupDevicePage : Page
  {
    public BackupDevicePage()
    {
      InitializeComponent();
    }
  }
}
