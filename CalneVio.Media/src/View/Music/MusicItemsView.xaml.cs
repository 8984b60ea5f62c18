/*
 * A plain user control whose constructor only loads its XAML markup, with no other code-behind
 * logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace CalneVio.Media.View.Music
{
    /// <summary>
    /// Interaction logic for MusicItemsView.xaml
    /// </summary>
    public partial class MusicItemsView : UserControl
    {
        public MusicItemsView()
        {
            InitializeComponent();
        }
    }
}
