/*
 * Loads the XAML content first and then makes the BackupHelpViewModel passed to the constructor
 * the DataContext, so the markup's bindings read their values from it.
 */
using System.Windows;
using System.Windows.Controls;
using CalneVio.BackupRestore.ViewModel;

namespace CalneVio.BackupRestore.View
{
  /// <summary>
  /// Interaction logic for BackupHelpView.xaml
  /// </summary>
  public partial class BackupHelpView : UserControl
  {
    public BackupHelpView( BackupHelpViewModel viewmodel )
    {
      InitializeComponent();

      this.DataContext = viewmodel;
    }
  }
}
