/*
 * Only loads the page's XAML content. This class sets no DataContext, so the page's bindings rely
 * on the context it is given from outside.
 */
using System.Windows;
using System.Windows.Controls;
using CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard;
using CalneVio.Services.Device;
using CalneVio.Services.Common;

namespace CalneVio.BackupRestore.View.DeviceSwitchWizard
{
  /// <summary>
  /// Interaction logic for OldDeviceConnectionPage.xaml
  /// </summary>
  public partial class OldDeviceConnectionPage : Page
  {
    public OldDeviceConnectionPage()
    {
      InitializeComponent();
    }
  }
}
