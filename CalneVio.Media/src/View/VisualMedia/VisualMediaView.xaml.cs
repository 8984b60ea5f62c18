/*
 * Hosts the visual media view and binds it to the given view model before its XAML content is
 * created.
 */
using CalneVio.Common.View;
using CalneVio.Media.ViewModel.VisualMedia;

namespace CalneVio.Media.View.VisualMedia
{
    /// <summary>
    /// Interaction logic for VisualMediaView.xaml
    /// </summary>
    public partial class VisualMediaView : ViewBase
    {
        public VisualMediaView(VisualMediaViewModel visualMediaViewModel)
        {
            DataContext = visualMediaViewModel;
            InitializeComponent();
        }
    }
}
