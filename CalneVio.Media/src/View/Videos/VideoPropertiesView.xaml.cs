using System.Windows.Controls;

namespace CalneVio.Media.View.Videos
{
    /// <summary>
    /// Interaction logic for VideoPropertiesView.xaml
    /// </summary>
    public partial class VideoPropertiesView : UserControl
    {
        public VideoPropertiesView()
        {
            // Only loads the XAML. The properties shown come from the inherited DataContext.
            InitializeComponent();
        }
    }
}
