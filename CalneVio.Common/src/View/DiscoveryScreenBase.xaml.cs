using System.Windows.Controls;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Interaction logic for DiscoveryScreenBase.xaml
    /// </summary>
    public partial class DiscoveryScreenBase : ViewBase
    {
        /// <summary>
        /// Header, description, extra content and buttons are laid out in XAML.
        /// </summary>
        public DiscoveryScreenBase()
        {
            InitializeComponent();
        }
    }
}
