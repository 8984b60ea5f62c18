using CalneVio.BackupRestore.ViewModel;
using CalneVio.Common;
using CalneVio.Common.View;
using System;
using System.Windows;

namespace CalneVio.BackupRestore.View
{
  /// <summary>
  /// Interaction logic for MessageView.xaml
  /// </summary>
  public partial class MessageView : Window
  {
    private MessageViewModel ViewModel;

    /// <summary>
    /// Create a new instance of the MessageView class.
    /// </summary>
    /// <param name="viewModel">The viewmodel that contains the business logic.</param>
    public MessageView( MessageViewModel viewModel )
    {
      InitializeComponent();
      this.ViewModel = viewModel;
      this.DataContext = ViewModel;
    }

    /// <summary>
    /// Applies the shared dialog styling once the window handle exists.
    /// </summary>
    protected override void OnSourceInitialized( EventArgs e )
    {
      base.OnSourceInitialized( e );
      WindowHelper.ResetWindow( this, WinStyle.DialogWindow );
    }

    /// <summary>
    /// Expanding and collapsing both run the same command, so it must toggle the detail state.
    /// </summary>
    private void Expander_Expanded( object sender, System.Windows.RoutedEventArgs e )
    {
      this.ViewModel.ShowDetailCommand.Execute( null );
    }

    private void Expander_Collapsed( object sender, System.Windows.RoutedEventArgs e )
    {
      this.ViewModel.ShowDetailCommand.Execute( null );
    }
  }
}
