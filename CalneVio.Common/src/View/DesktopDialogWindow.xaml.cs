/*
 * Hosts a dialog whose content and buttons come from a DesktopDialogViewModel and records which
 * button was pressed in the view model's Result. A button click stores that button's Tag as
 * Result. When the window is visible and active, the click also sets DialogResult to true, and
 * then the window closes. The view model can also close the window by raising CloseNow. Loading a
 * cancel button pre-sets Result to its Tag, so the cancel value stands until a click replaces it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Interaction logic for DesktopDialogWindow.xaml
    /// </summary>
    public partial class DesktopDialogWindow : Window
    {
        public DesktopDialogWindow(DesktopDialogViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;

            viewModel.CloseNow += OnCloseRequested;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Both flags together strip the system menu, which removes the title-bar close button,
            // so closing goes through the dialog's buttons or CloseNow.
            WindowHelper.ResetWindow(this, WinStyle.NO_ICON | WinStyle.NO_CLOSE);
        }

        private void OnButtonClicked(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as DesktopDialogViewModel;
            if (viewModel != null)
            {
                var button = (Button)e.Source;
                viewModel.Result = button.Tag;

                // DialogResult can be set only on a window shown with ShowDialog, and setting it
                // closes the window. The visibility and activity checks guard that call, and the
                // HasValue check keeps any value already set.
                if (IsVisible && IsActive)
                {
                    if (!DialogResult.HasValue)
                    {
                        DialogResult = true;
                    }
                }
            }

            CloseWindow(viewModel);
        }

        private void OnButtonLoaded(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;

            if (button.IsDefault)
            {
                button.Focus();
            }

            if (button.IsCancel)
            {
                var viewModel = DataContext as DesktopDialogViewModel;
                if (viewModel != null && button.Tag != null)
                {
                    // Only a non-null Tag is cast, and the cast expects cancel buttons to carry a
                    // MessageBoxResult as their Tag.
                    viewModel.Result = (MessageBoxResult)button.Tag;
                }
            }
        }

        private void OnCloseRequested(object sender, EventArgs e)
        {
            var viewModel = DataContext as DesktopDialogViewModel;
            CloseWindow(viewModel);
        }

        private void CloseWindow(DesktopDialogViewModel viewmodel)
        {
            // Unsubscribing before closing drops the view model's reference to this window, so a
            // later CloseNow no longer reaches it.
            viewmodel.CloseNow -= OnCloseRequested;
            Close();
        }
    }
}
