/*
 * Opens a modal details window for the plugin the user double-clicks in the list. The XAML
 * double-click handler takes the list's selected item and passes it to a static helper. The helper
 * builds a DetailsView, binds it to that plugin view model, and shows it as a modal window.
 */
using System.Windows.Input;
using System.Windows.Controls;
using CalneVio.Common.Extensions;
using CalneVio.AddinSync.View;
using CalneVio.AddinSync.ViewModel;

namespace CalneVio.AddinSync.View
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
        }

        #region Xaml handlers

        /// <summary>
        /// Event handler for ListView mouse double click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ListView_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListView listView = sender as ListView;
            // The cast uses 'as', so a selected item that is not a PluginViewModel gives a null
            // DataContext rather than throwing.
            PluginViewModel pluginvm = listView.SelectedItem as PluginViewModel;
            ShowPluginDetailsExecute(pluginvm);
        }

        #endregion

        #region Command Handlers (triggered from Xaml event handlers)

        /// <summary>
        /// Unlike MainViewModel's version, this sets no owner window and shows the view through the
        /// ShowModalWindow extension from the common extensions namespace.
        /// </summary>
        private static void ShowPluginDetailsExecute(PluginViewModel pluginvm)
        {
            DetailsView view = new DetailsView();
            view.DataContext = pluginvm;
            view.ShowModalWindow();
        }

        #endregion
    }
}
