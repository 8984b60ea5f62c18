/*
 * Supplies the button handlers for message-box style views. A click stores the clicked button's
 * Tag as the MessageBoxResult on a MessageBoxViewModel data context, and loading a button focuses
 * it if it is marked as default.
 */
using System.Windows;
using System.Windows.Controls;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Base class for simple xaml MessageBox replacement UI.
    /// </summary>
    public class MessageBoxViewBase : ViewBase
    {
        
        protected void OnButtonClicked(object sender, RoutedEventArgs e)
        {
            MessageBoxViewModel vm = DataContext as MessageBoxViewModel;

            // Under any other data context the click changes nothing.
            if (null != vm)
            {
                // Each button's Tag has to hold a MessageBoxResult, because any other Tag makes
                // the cast throw.
                Button button = (Button)e.Source;
                vm.Result = (MessageBoxResult)button.Tag;
            }
        }

        protected void OnButtonLoaded(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            if (button.IsDefault)
            {
                button.Focus();
            }
        }
    }
}
