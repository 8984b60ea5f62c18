/*
 * Binds the window to the BackupRestoreProgressViewModel passed in. In OnSourceInitialized, once
 * the base class has run and the window source exists, it applies WindowHelper.ResetWindow with
 * the DialogWindow style.
 */
using CalneVio.BackupRestore.ViewModel;
using CalneVio.Common;
using CalneVio.Common.View;
using System;
using System.Windows;

namespace CalneVio.BackupRestore.View
{
  /// <summary>
  /// Interaction logic for BackupRestoreProgressView.xaml
  /// </summary>
  public partial class BackupRestoreProgressView : Window
  {
    public BackupRestoreProgressView( BackupRestoreProgressViewModel viewModel )
    {
      InitializeComponent();
      this.DataContext = viewModel;
    }

    protected override void OnSourceInitialized( EventArgs e )
    {
      base.OnSourceInitialized( e );
      WindowHelper.ResetWindow( this, WinStyle.DialogWindow );
    }
  }
}
