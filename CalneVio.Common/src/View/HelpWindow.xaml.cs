using System;
using System.Windows;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Interaction logic for HelpWindow.xaml
    /// </summary>
    public partial class HelpWindow : Window
    {
        public HelpWindow()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Shows the help page of the view model (a new view model is set for each request).
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = e.NewValue as CalneVio.Common.ViewModel.HelpWindowViewModel;
            if (viewModel != null)
            {
                HelpWebBrowser.Navigate(viewModel.HelpFileUri);
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Only the icon is removed; the close button stays so the help window can be
            // dismissed.
            WindowHelper.ResetWindow(this, WinStyle.NO_ICON);
        }
    }
}
