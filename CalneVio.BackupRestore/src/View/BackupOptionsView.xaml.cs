using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Events;
using CalneVio.Common;
using CalneVio.Common.Logging;
using CalneVio.Common.Navigation;
using CalneVio.Common.View;
using CalneVio.BackupRestore.ViewModel;
using CalneVio.Common.Events;
using CalneVio.Services.Configuration;

namespace CalneVio.BackupRestore.View
{
  /// <summary>
  /// Interaction logic for BackupOptionsView.xaml
  /// </summary>
  public partial class BackupOptionsView : Window
  {
    private BackupOptionsViewModel ViewModel
    {
      get;
      set;
    }

    /// <summary>
    /// Create a new instance of the BackupOptionsView class.
    /// </summary>
    /// <param name="viewModel">The viewmodel that contains the business logic.</param>
    public BackupOptionsView( BackupOptionsViewModel viewModel )
    {
      InitializeComponent();
      this.ViewModel = viewModel;
      this.DataContext = ViewModel;
    }

    /// <summary>
    /// Subscribing here ties the dialog to configuration changes once its window handle exists.
    /// </summary>
    protected override void OnSourceInitialized( EventArgs e )
    {
      base.OnSourceInitialized( e );

      // If a configuration change notification is issued the window
      // should close.
      DesktopApplication.Resolver.Resolve<IEventAggregator>().GetEvent<ConfigurationEvent>().Subscribe(
        arg =>
        {
          Close();
        } );

      // Applies the shared dialog window styling after the handle is created.
      WindowHelper.ResetWindow( this, WinStyle.DialogWindow );
    }
  }
}
