/*
 * Binds the control to its view model and registers itself in the view model's CurrentView
 * property for as long as it is shown. The Unloaded handler sets CurrentView back to null, so the
 * view model stops holding a control that has left the screen.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using CalneVio.BackupRestore.ViewModel;

namespace CalneVio.BackupRestore.View
{
  /// <summary>
  /// Interaction logic for BackupListViewView.xaml
  /// </summary>
  public partial class BackupListViewView : System.Windows.Controls.UserControl
  {
    private BackupListViewViewModel ViewModel
    {
      get;
      set;
    }

    public BackupListViewView( BackupListViewViewModel viewModel )
    {
      InitializeComponent();
      ViewModel = viewModel;
      DataContext = ViewModel;

      @ViewModel.CurrentView = this;
    }

    private void UserControl_Unloaded( object sender, RoutedEventArgs e )
    {
      this.ViewModel.CurrentView = null;
    }
  }
}
