/*
 * A video page derived from ViewBase; its constructor only loads the XAML that defines the page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CalneVio.Common.View;

namespace CalneVio.Media.View.Videos
{
    /// <summary>
    /// Interaction logic for VideoView.xaml
    /// </summary>
    public partial class VideoView : ViewBase
    {
        public VideoView()
        {
            InitializeComponent();
        }
    }
}
