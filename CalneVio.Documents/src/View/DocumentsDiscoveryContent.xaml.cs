/*
 * Code-behind for a ViewBase view that only loads its XAML content.
 */
using CalneVio.Common.View;

namespace CalneVio.Documents.View
{
    /// <summary>
    /// Interaction logic for DocumentsDiscoveryContent.xaml
    /// </summary>
    public partial class DocumentsDiscoveryContent : ViewBase
    {
        public DocumentsDiscoveryContent()
        {
            InitializeComponent();
        }
    }
}
