/*
 * Binds this control to the BackupRestoreMainViewModel it is given, not to a view model of its
 * own, by setting DataContext after InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using CalneVio.BackupRestore.ViewModel;

namespace CalneVio.BackupRestore.View
{
  /// <summary>
  /// Interaction logic for BackupNowView.xaml
  /// </summary>
  public partial class BackupNowView : System.Windows.Controls.UserControl
  {
    public BackupNowView( BackupRestoreMainViewModel viewmodel )
    {
      InitializeComponent();

      this.DataContext = viewmodel;
    }
  }
}
