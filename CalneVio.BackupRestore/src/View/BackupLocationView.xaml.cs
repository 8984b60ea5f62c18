/*
 * Loads the XAML content and assigns the BackupLocationViewModel passed to the constructor as
 * DataContext, so all bindings in the markup resolve against it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using CalneVio.BackupRestore.ViewModel;

namespace CalneVio.BackupRestore.View
{
  /// <summary>
  /// Interaction logic for BackupLocationView.xaml
  /// </summary>
  public partial class BackupLocationView : System.Windows.Controls.UserControl
  {
    public BackupLocationView( BackupLocationViewModel viewModel )
    {
      InitializeComponent();
      DataContext = viewModel;
    }
  }
}
