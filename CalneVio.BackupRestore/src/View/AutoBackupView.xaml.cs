/*
 * Loads the control's XAML content and then sets DataContext to the AutoBackupViewModel passed in,
 * so every binding in the markup resolves against that view model.
 */
using System.Windows;
using System.Windows.Controls;
using CalneVio.BackupRestore.ViewModel;

namespace CalneVio.BackupRestore.View
{
  /// <summary>
  /// Interaction logic for AutoBackupView.xaml
  /// </summary>
  public partial class AutoBackupView : UserControl
  {
    public AutoBackupView( AutoBackupViewModel viewmodel )
    {
      InitializeComponent();

      this.DataContext = viewmodel;
    }
  }
}
