using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CalneVio.Media.View.Settings
{
    /// <summary>
    /// Interaction logic for LastSyncView.xaml
    /// </summary>
    public partial class LastSyncView : UserControl
    {
        /// <summary>
        /// Create a new LastSyncView.
        /// </summary>
        public LastSyncView()
        {
            // Builds the last sync view from XAML; the control adds no behaviour.
            InitializeComponent();
        }
    }
}
