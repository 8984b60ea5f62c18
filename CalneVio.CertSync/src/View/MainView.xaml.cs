/*
 * Code-behind for the main certificate-sync view. It binds the static import and sync shortcut
 * commands to static handlers on MainViewModel, copies its own visibility into
 * MainViewModel.IsCertSyncVisible, and selects the first certificates tab whenever it loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static CalneVio.CertSync.CertSyncApplication;
using CalneVio.CertSync.Model;
using CalneVio.Common;
using CalneVio.Common.View;
using CalneVio.Services.Interfaces;

namespace CalneVio.CertSync.View
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView
    {
		public static RoutedCommand ImportCertKeyShortcutCommand = new RoutedCommand();
		public static RoutedCommand SyncCertKeyShortcutCommand = new RoutedCommand();

        public MainView()
        {
            InitializeComponent();

            this.IsVisibleChanged += OnIsVisibleChanged;

            // Routed commands reach these bindings only while the command is raised inside this
            // view's element tree, so the shortcuts apply within this view.
            CommandBinding importCommandBinding = new CommandBinding(
				ImportCertKeyShortcutCommand,
				new ExecutedRoutedEventHandler(MainViewModel.ExecutedImportCertKeyShortcutCommand),
                new CanExecuteRoutedEventHandler(MainViewModel.CanExecuteImportCertKeyShortcutCommand));
			CommandBinding syncCommandBinding = new CommandBinding(
				SyncCertKeyShortcutCommand,
				new ExecutedRoutedEventHandler(MainViewModel.ExecutedSyncCertKeyShortcutCommand),
                new CanExecuteRoutedEventHandler(MainViewModel.CanExecuteSyncCertKeyShortcutCommand));
            
            CommandBindings.Add(importCommandBinding);
			CommandBindings.Add(syncCommandBinding);

            Loaded += (sender, e) =>
            {
                // Loaded can fire more than once if the view is re-attached, and each time
                // selection returns to the first tab.
                CertificatesTabControl.SelectedIndex = 0;
            };
        }

        internal void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // For IsVisibleChanged, NewValue is the boxed bool of IsVisible, so the cast holds.
            MainViewModel.IsCertSyncVisible = (bool) args.NewValue;
        }
    }
}
