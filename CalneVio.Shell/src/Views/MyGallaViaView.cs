/*
 * A summary control that opens device options when the summary area is double-clicked.
 */
namespace CalneVio.Shell.Views
{
    using CalneVio.Common.Commands;
    using CalneVio.Shell.ViewModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ApplicationCommands = CalneVio.Common.Commands.ApplicationCommands;

    public partial class MyGallaViaView : UserControl
    {
        public MyGallaViaView()
        {
            this.InitializeComponent();
        }

        void SummaryScreen_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount is 2 only on the second press of a double click. A single press, or the
            // third press of a triple click, does nothing.
            if (e.ClickCount == 2)
            {
                this.ExecuteDeviceOptionsCommand();
            }
        }

        private void ExecuteDeviceOptionsCommand()
        {
            // CanExecute is checked first, so a double click does nothing while the command is
            // unavailable.
            if (ApplicationCommands.DeviceOptionsCommand.CanExecute(null))
            {
                ApplicationCommands.DeviceOptionsCommand.Execute(null);
            }
        }

    }
}
