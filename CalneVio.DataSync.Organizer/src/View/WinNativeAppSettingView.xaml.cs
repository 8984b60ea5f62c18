using System.Windows;
using System.Windows.Controls;

namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>
    /// Interaction logic for WinNativeAppSettingView.xaml
    /// </summary>
    public partial class WinNativeAppSettingView : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public WinNativeAppSettingView()
        {
            // Builds the visual tree from the XAML markup.
            InitializeComponent();
        }
    }
}
