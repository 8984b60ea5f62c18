/*
 * A device options wizard page. Each time it receives a non-null data context, it hosts a new
 * date/time sync view built from that context's DateTimeViewModel. It passes every text edit in
 * its text box to DeviceOptionsViewModel's TextChangedCommand.
 */
namespace CalneVio.Shell.Views.FirstRunWizard
{
    using CalneVio.Common.Logging;
    using CalneVio.Shell.ViewModel.FirstRunWizard;
    using CalneVio.Shell.ViewModel.Interfaces;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DeviceOptionsPage.xaml
    /// </summary>
    public partial class DeviceOptionsPage : Page
    {
        public DeviceOptionsPage()
        {
            this.InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(DeviceOptionsPage_DataContextChanged);
        }

        void DeviceOptionsPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext == null)
                return;
            DeviceOptionsViewModel viewmodel = this.DataContext as DeviceOptionsViewModel;
            // A new SyncDateTimeView replaces the hosted content on every change, so the sync
            // panel always matches the current view model.
            SyncDateTime.Content = new SyncDateTimeView(viewmodel.DateTimeViewModel);
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The command is reached through the type, not through the bound instance, so this
            // call does not read the data context.
            DeviceOptionsViewModel.TextChangedCommand.Execute((sender as TextBox).Text);
        }
    }
}
