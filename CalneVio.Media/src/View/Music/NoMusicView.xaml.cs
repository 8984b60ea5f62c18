/*
 * A ViewBase-derived view whose constructor only loads its XAML; its content and bindings come
 * from the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CalneVio.Common.View;

namespace CalneVio.Media.View.Music
{
    /// <summary>
    /// Interaction logic for NoMusicView.xaml
    /// </summary>
    public partial class NoMusicView : ViewBase
    {
        public NoMusicView()
        {
            InitializeComponent();
        }
    }
}
