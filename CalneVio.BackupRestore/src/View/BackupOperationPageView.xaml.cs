/*
 * Lets the user rename a backup file in place and keeps the view model's Filename in step with the
 * text box. The edit button, by mouse press or Space key, unlocks and focuses the BackupFileName
 * box, selects its text and hides itself. Return or any loss of keyboard focus locks the box again
 * and shows the button. Every text change copies the box's text into the DataContext view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalneVio.BackupRestore.ViewModel;

namespace CalneVio.BackupRestore.View
{
    /// <summary>
    /// Interaction logic for BackupOperationPageView.xaml
    /// </summary>
    public partial class BackupOperationPageView : UserControl
    {
        public BackupOperationPageView()
        {
            InitializeComponent();
        }

        void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            BackupOperationPageViewModel model = ((BackupOperationPageViewModel)this.DataContext);
            model.Filename = BackupFileName.Text;
        }

        private void EditNameButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            BackupFileName.IsReadOnly = false;
            BackupFileName.IsEnabled = true;
            BackupFileName.Focus();
            // Selecting the whole name lets the first keystroke replace it outright.
            BackupFileName.Select(0, BackupFileName.Text.Length);
            EditNameButton.Visibility = Visibility.Collapsed;
        }

        private void EditNameButton_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                BackupFileName.IsReadOnly = false;
                BackupFileName.IsEnabled = true;
                BackupFileName.Focus();
                BackupFileName.Select(0, BackupFileName.Text.Length);
                EditNameButton.Visibility = Visibility.Collapsed;
                // Marking the Space press handled stops it from bubbling further up the element
                // tree.
                e.Handled = true;
            }
        }

        private void EditNameTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                BackupFileName.IsReadOnly = true;
                BackupFileName.IsEnabled = false;
                EditNameButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Handled on the preview event, so clicking elsewhere ends editing just as Return does.
        /// </summary>
        private void EditNameTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            BackupFileName.IsReadOnly = true;
            BackupFileName.IsEnabled = false;
            EditNameButton.Visibility = Visibility.Visible;
        }

    }
}
