/*
 * Code-behind for discovery content built on ViewBase; it only loads its XAML.
 */
using CalneVio.Common.View;

namespace CalneVio.Media.View.FileSystem
{
    public partial class FsdsDiscoveryContent : ViewBase
    {
        public FsdsDiscoveryContent()
        {
            InitializeComponent();
        }
    }
}
