/*
 * Wizard page that just loads its XAML content. It assigns no DataContext, so its bindings use the
 * one the page receives from outside.
 */
using System.Windows;
using System.Windows.Controls;
using CalneVio.Services.Device;
using CalneVio.Services.Common;

namespace CalneVio.BackupRestore.View.DeviceSwitchWizard
{
  /// <summary>
  /// Interaction logic for RestoreDevicePage.xaml
  /// </summary>
  public partial class RestoreDevicePage : Page
  {
    public RestoreDevicePage()
    {
      InitializeComponent();
    }
  }
}
