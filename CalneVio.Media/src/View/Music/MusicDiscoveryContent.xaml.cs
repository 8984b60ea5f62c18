/*
 * Code-behind for a view derived from ViewBase; its constructor only loads the XAML, which defines
 * the content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CalneVio.Common.View;
using CalneVio.Media.ViewModel.Music;

namespace CalneVio.Media.View.Music
{
    /// <summary>
    /// Interaction logic for MusicDiscoveryContent.xaml
    /// </summary>
    public partial class MusicDiscoveryContent : ViewBase
    {
        public MusicDiscoveryContent()
        {
            InitializeComponent();
        }
    }
}
