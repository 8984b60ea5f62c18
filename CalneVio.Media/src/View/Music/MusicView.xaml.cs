/*
 * A music page that, when a category menu item is clicked, finds the CollectionsView inside its
 * content and asks it to toggle that category's visibility.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CalneVio.Common.View;
using CalneVio.Media.ViewModel.Music;
using CalneVio.Common.Extensions;

namespace CalneVio.Media.View.Music
{
    /// <summary>
    /// Interaction logic for MusicView.xaml
    /// </summary>
    public partial class MusicView : ViewBase
    {       
        public MusicView() : base()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// Toggle MusicCategory visibility
        /// </summary>
        private void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            // OriginalSource is used instead of sender, so the handler acts on the menu item that
            // was actually clicked.
            MenuItem menu = e.OriginalSource as MenuItem;

            MusicCategoryMenuItemViewModel viewModel = menu.DataContext as MusicCategoryMenuItemViewModel;

            CollectionsView collectionsView = this.musicContent.GetChild<CollectionsView>(string.Empty);
          
            // The click does nothing when no CollectionsView exists under musicContent.
            if (collectionsView != null)
            {
                collectionsView.ToggleMusicCategories(viewModel);
            }
        }
    }
}
