/*
 * An options control that rebuilds its hosted date/time sync view whenever a non-null data context
 * arrives. It sends each text edit either to the device-name command or to email validation on its
 * GeneralOptionsViewModel.
 */
namespace CalneVio.Shell.Views
{
    using CalneVio.Shell.ViewModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for GeneralOptionsView.xaml
    /// </summary>
    public partial class GeneralOptionsView : UserControl
    {
        public GeneralOptionsView()
        {
            this.InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(GeneralOptionsView_DataContextChanged);
        }

        void GeneralOptionsView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext == null)
                return;
            GeneralOptionsViewModel viewmodel = this.DataContext as GeneralOptionsViewModel;
            SyncDateTime.Content = new SyncDateTimeView(viewmodel.DateTimeViewModel);
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An edit is ignored unless the data context is a GeneralOptionsViewModel and the
            // sender is a TextBox.
            if ((this.DataContext is GeneralOptionsViewModel) && sender is TextBox)
            {
                GeneralOptionsViewModel viewmodel = this.DataContext as GeneralOptionsViewModel;
                TextBox textBox = sender as TextBox;
                // Several text boxes share this handler and are told apart by name. Text from the
                // box named deviceNameBox goes to TextChangedCommand, and text from any other box
                // is validated as an email address. If deviceNameBox were renamed in the XAML,
                // device names would be sent to email validation.
                if (textBox.Name == "deviceNameBox")
                    viewmodel.TextChangedCommand.Execute(textBox.Text);
                else
                    viewmodel.ValidateEmailAddress(textBox.Text);
            }
        }
    }
}
