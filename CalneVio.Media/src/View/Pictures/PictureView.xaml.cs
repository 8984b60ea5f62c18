/*
 * A ViewBase-derived picture page whose constructor only loads its XAML; its content and bindings
 * come from the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CalneVio.Common.View;

namespace CalneVio.Media.View.Pictures
{
    /// <summary>
    /// Interaction logic for PictureView.xaml
    /// </summary>
    public partial class PictureView : ViewBase
    {
        public PictureView()
        {
            InitializeComponent();
        }
    }
}
